using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace FW_Android.Klasy
{
    /// <summary>
    /// The app's blob storage (Constans.storageAddress).
    /// </summary>
    public class BlobStorage
    {
        /// <summary>
        /// A reference to the container of that name; the container is not created here.
        /// </summary>
        public CloudBlobContainer GetContainer(string nazwa)
        {
            CloudStorageAccount konto = CloudStorageAccount.Parse(Constans.storageAddress);
            return konto.CreateCloudBlobClient().GetContainerReference(nazwa);
        }
    }
}
