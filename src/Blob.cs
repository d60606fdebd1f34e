/*
 * Declares a class whose only method is private, asynchronous and has an empty body.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using System;
using System.Threading.Tasks;

namespace BuKuBlobConsoleApp1
{
    class Blob
    {

            private static async Task BuKuBlob(String[] args)
            {

            }
        }
}
