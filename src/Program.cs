/*
 * Uploads local files to the blob container "buku" from name and path pairs given on the command
 * line, and logs each step to text files under the local application data folder. Main joins the
 * arguments into one string, splits it on commas into items, splits each item on '#' into a blob
 * name and a local path, and hands each pair to UploadBlob. UploadBlob runs on its own thread, and
 * Main waits for it, so uploads go one at a time in argument order. UploadBlob depends on the
 * static containerClient, which Main sets before the loop. Main writes to log.txt, and UploadBlob
 * writes to upload.txt.
 */
using System;
using Azure;
using Azure.Storage.Blobs;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;
using System.IO;

            
namespace BuKuBlobConsoleApp1
{
    class Program
    {
        /// <summary>
        /// Set once in Main and then used only to obtain containerClient.
        /// </summary>
        private static BlobServiceClient blobServiceClient;
        /// <summary>
        /// Shared with UploadBlob; it must be assigned before the first upload thread starts.
        /// </summary>
        private static BlobContainerClient containerClient;
        static async Task Main(string[] args)
        {
            String connectionString =
              "DefaultEndpointsProtocol=https;AccountName=examplestorageacct;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";
            // A non-null value of this environment variable replaces the inline string.
            connectionString = Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING") ?? connectionString;
            string libraryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            libraryPath += @"\Packages\33737AltaDexPrivateLi.BuKu_by28eyqcvpcxg\BuKuUtilitiesApp\BukuUpload\log.txt";

            String commands = "";
            String containerName = "";

            if (args.Length == 0)
            {
                // Appends to log.txt, as every other write to it does.
                using (StreamWriter sw = new StreamWriter(libraryPath, true))
                    sw.WriteLine($"{DateTime.Now.ToString()} => No Arguments received " + "\n");
                return;
            }
        

            // Several arguments are joined with single spaces, nothing before the first, and
            // splitting happens only on commas. For example, args "a#x" and "y" become "a#x y",
            // a single item with name "a" and path "x y".
            if (args.Length > 1)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    commands = commands + (i > 0 ? " " : "") + args[i];
                }
            }
            else
            {
                commands = args[0];
            }

            blobServiceClient = new BlobServiceClient(connectionString);

            containerName = "buku";
            String blobfolderPathAndFileName = "";
            String localFilePath = "";

            containerClient = blobServiceClient.GetBlobContainerClient(containerName);

            using (StreamWriter sw = new StreamWriter(libraryPath, true))
                sw.WriteLine($"{DateTime.Now.ToString()}" + "Command Received => " + commands + "\n");

            try
            {
                // An item with no '#' makes subValues[1] throw. The catch below logs that
                // exception, and every later item is then skipped.
                string[] subs = commands.Split(',');
                using (StreamWriter sw = new StreamWriter(libraryPath, true))
                    foreach (String subKey in subs)
                    {
                        string[] subValues = subKey.Split('#');
                        Console.WriteLine($"<{subValues[0]}> == <{subValues[1]}>");
                        blobfolderPathAndFileName = subValues[0];
                        localFilePath = subValues[1];

                        DateTime uploadTime = DateTime.Now;
                        sw.WriteLine($"{uploadTime.ToString()}" + " blobClient.Upload " + blobfolderPathAndFileName + " == " + localFilePath + "\n");
                        // The lambda captures the two outer variables, not copies of them. Join
                        // finishes before the next iteration reassigns them, so each thread reads
                        // its own pair.
                        Thread th = new Thread(() => UploadBlob(blobfolderPathAndFileName, localFilePath));
                        th.Start();
                        th.Join();
                        sw.WriteLine($"{DateTime.Now.ToString()}" + " " + "After Thread start " + " " + "\n");
                    }
            }
            catch (Exception ex)
            {
                using (StreamWriter sw = new StreamWriter(libraryPath, true))
                    sw.WriteLine($"{DateTime.Now.ToString()}" + " Exception => " + ex.Message + "\n");



            }
            
        }

        /// <summary>
        /// Swallows and logs its own exceptions, so a failed upload does not stop Main's loop.
        /// </summary>
        private static void UploadBlob(String blobfolderPathAndFileName, String localFilePath)
        {
            string libraryPath2 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            libraryPath2 += @"\Packages\33737AltaDexPrivateLi.BuKu_by28eyqcvpcxg\BuKuUtilitiesApp\BukuUpload\upload.txt";
            try
            {

                // Passing true overwrites any blob that already has this name.
                Response<BlobContentInfo> result = containerClient.GetBlobClient(blobfolderPathAndFileName).Upload(localFilePath, true);
                using (StreamWriter sw = new StreamWriter(libraryPath2, true))
                    sw.WriteLine($"{DateTime.Now.ToString()}" + "  " + "File uploaded succesfully " + localFilePath + "  " + "***Retuen val  =>" + result + "<=  " + "***Raw response = " + result.GetRawResponse() + "\n");


            }
            catch (Exception ex)
            {
                using (StreamWriter sw = new StreamWriter(libraryPath2, true))
                    sw.WriteLine($"{DateTime.Now.ToString()}" + "Upload Blob Exception => " + ex.Message + "\n");

            }

        }

    }
}
