// Setup of the Azurite stand-in for the storage account, not part of the program:
// creates the container buku, which exists already on the real account.
#:package Azure.Storage.Blobs@12.30.1
new Azure.Storage.Blobs.BlobContainerClient("UseDevelopmentStorage=true", "buku").CreateIfNotExists();
