using System;
using System.Threading.Tasks;
using Android.Content;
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

        /// <summary>
        /// Uploads a picture to the job's container ("firma&lt;firmaid&gt;zlecenie&lt;zlecenieID&gt;",
        /// created public when missing) under its file name and answers the blob's address; when the
        /// upload fails, the local path it was given.
        /// </summary>
        public static async Task<string> pictureUpload(Context kontekst, int firmaid, int zlecenieID, byte[] zdjecie, string sciezka)
        {
            try
            {
                CloudBlobContainer container = new BlobStorage().GetContainer("firma" + firmaid + "zlecenie" + zlecenieID);
                if (await container.CreateIfNotExistsAsync())
                {
                    BlobContainerPermissions permissions = await container.GetPermissionsAsync();
                    permissions.PublicAccess = BlobContainerPublicAccessType.Blob;
                    await container.SetPermissionsAsync(permissions);
                }
                CloudBlockBlob blob = container.GetBlockBlobReference(System.IO.Path.GetFileName(sciezka));
                blob.Properties.ContentType = "image/jpeg";
                await blob.UploadFromByteArrayAsync(zdjecie, 0, zdjecie.Length);
                return blob.Uri.ToString();
            }
            catch (Exception)
            {
                return sciezka;
            }
        }
    }
}
