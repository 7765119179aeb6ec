// Example caller of the Blob Proxy feature facade: downloads a file through the Blob Proxy, block by block.
// It starts the stand-ins of the Blob Proxy service and the caching service on 127.0.0.1 first.
// Usage: dotnet run --project example/BlobProxyExample -- <file> [<output file>]
namespace BlobProxyExample
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Tekla.DataSharing.BlobProxyStandIn;
    using Tekla.DataSharing.BlobProxyTransfer;

    public static class Program
    {
        /// <summary>
        /// Returns 2 when no file is given, otherwise 0 after driving the facade in order: find the
        /// endpoint, initialize, connect, open the download, list the blocks, fetch each block,
        /// close the download and delete the blob.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: BlobProxyExample <file> [<output file>]");
                return 2;
            }

            var file = new FileInfo(args[0]);
            // Without a second argument the copy goes next to the source, so /data/a.txt is
            // written to /data/a.txt.copy.
            var output = args.Length > 1 ? args[1] : file.FullName + ".copy";
            // A new temporary directory serves as the service's cache, and the recursive delete at
            // the end removes it.
            var cache = Directory.CreateTempSubdirectory("blobproxy-cache").FullName;

            // Port 0 lets the operating system pick a free port, so the caching service is given
            // host.EndpointAddress rather than a fixed address; the two services are disposed in
            // reverse order.
            using (var host = new NetTcpServiceHost<IBlobProxyService>(new BlobProxyService(cache), 0))
            using (new CachingService(host.EndpointAddress))
            {
                var facade = new Tekla.DataSharing.BlobProxyFacade.BlobProxyFacade(new object());
                facade.WriteClientLogInfoCallback = Console.WriteLine;

                // The address found here is passed to InitializeFacade, so this lookup has to come
                // first.
                var endpoint = await facade.GetBlobProxyEndpointAsync();
                Console.WriteLine("GetBlobProxyEndpointAsync: " + endpoint.Success + " " + endpoint.EndpointAddress + " " + endpoint.ErrorMessage);
                facade.InitializeFacade("example", endpoint.EndpointAddress);

                using (var connection = facade.ConnectProxyService())
                {
                    Console.WriteLine("ConnectProxyService: " + connection.Success + " " + connection.ErrorMessage);
                    var transferId = Guid.NewGuid();
                    // The transfer id links OpenDownload, every GetBlock and CloseDownload; the
                    // source is the local file, passed as a file URI together with its length.
                    var open = facade.OpenDownload(connection, transferId, "container", "folder", file.Name, file.Length, null, new Uri(file.FullName).AbsoluteUri);
                    Console.WriteLine("OpenDownload: " + open.Success + " block size " + open.BlockSize + " " + open.ErrorMessage);

                    var blocks = facade.ListNewBlockNumbers(connection, "container", "folder", file.Name, null);
                    Console.WriteLine("ListNewBlockNumbers: " + blocks.Success + " " + blocks.BlobNumberList.Count + " blocks " + blocks.ErrorMessage);

                    using (var stream = File.Create(output))
                    {
                        foreach (var number in blocks.BlobNumberList)
                        {
                            // Each block is requested with the block size that OpenDownload
                            // reported.
                            var block = facade.GetBlock(connection, transferId, "container", "folder", file.Name, number, open.BlockSize);
                            Console.WriteLine("GetBlock " + number + ": " + block.Success + " " + (block.Block == null ? 0 : block.Block.Bytes.Length) + " bytes " + block.ErrorMessage);
                            // The blocks are appended in the order ListNewBlockNumbers returned
                            // them, so the output is their concatenation in that order.
                            stream.Write(block.Block.Bytes);
                        }
                    }

                    Console.WriteLine("Wrote " + output);
                    // The output stream is already closed when the transfer is closed.
                    var close = facade.CloseDownload(connection, transferId);
                    Console.WriteLine("CloseDownload: " + close.Success + " " + close.ErrorMessage);
                    var delete = facade.DeleteBlob(connection, "container", "folder", file.Name);
                    Console.WriteLine("DeleteBlob: " + delete.Success + " " + delete.ErrorMessage);
                }
            }

            Directory.Delete(cache, true);
            return 0;
        }
    }
}
