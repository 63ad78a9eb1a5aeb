/*
 * Tests the media import from start to finish. Media staged for products, variations, product kits
 * and categories are fetched by a downloader from a configured folder or over HTTP, stored as
 * CatalogMedia, and linked into the entry's CommerceMediaCollection. The media are saved in
 * global-assets folders that mirror the category tree under a folder named by the store id.
 * SiteWithEntries stages the store, categories and entries that the media attach to, and
 * StageMedia stages one media document for a record. Entry, Media, Folder and Bytes read the
 * results back. Optional config rewrites swap media folders or storage. The cloud storage test
 * runs against a local Azurite started through node and is skipped when node is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Commerce.SpecializedProperties;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web;
using Mediachase.Commerce.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Images;
using Prinerio.Storefront.Connector.Tests.Support;
using Xunit;

namespace Prinerio.Storefront.Connector.Tests.Media
{
    public class MediaImportTests
    {
        /// <summary>
        /// The file-system storage element of the site config. Tests replace this exact text to
        /// remove it or switch to cloud storage.
        /// </summary>
        private const string FileSystemStorage = "<fileSystemStorage temporaryFilePath=\"{dir}/storage\" />";

        [Theory]
        [InlineData(StagingType.ProductMedia, "boot")]
        [InlineData(StagingType.VariationMedia, "boot-42")]
        [InlineData(StagingType.ProductKitMedia, "kit")]
        [InlineData(StagingType.CategoryMedia, "shoes")]
        public void MediaOfAnEntryAreDownloadedStoredSavedInTheCategoryFolderAndLinked(StagingType type, string recordId)
        {
            var site = SiteWithEntries();
            WriteMedia(site, "front.jpg", "front");
            StageMedia(site, type, recordId, false, "front.jpg");

            // One run imports both the staged entries and their media.
            site.Run();

            // Single() asserts that exactly one media link was added.
            var link = Entry(site, recordId).CommerceMediaCollection.Single();
            Assert.Equal(new[] { "image", "gallery" }, new[] { link.AssetType, link.GroupName });
            var media = Media(site, link.AssetLink);
            Assert.Equal(new[] { "front.jpg", "front.jpg" }, new[] { media.Name, media.SourceUrl });
            // All four record types end up in the Shoes folder: boot and kit name 'shoes' as their
            // category, boot-42 belongs to boot, and 'shoes' is the category itself.
            Assert.Equal(Folder(site, CatalogSite.StoreId, "Shoes"), media.ParentLink);
            Assert.Equal("front", Bytes(media));
            // After the run, the temporary storage folder holds no files.
            Assert.Empty(Directory.GetFiles(Path.Combine(site.Directory, "storage")));
        }

        [Fact]
        public void MediaTreeMirrorsTheCategoryTreeUnderTheChannelsFolderInTheGlobalAssets()
        {
            var site = SiteWithEntries();

            site.Run();

            var folders = site.Get<IContentLoader>();
            Assert.Equal(new[] { "Shoes" }, folders.GetChildren<ContentFolder>(Folder(site, CatalogSite.StoreId)).Select(x => x.Name));
            // The category tree shoes > boots appears again as folders Shoes > Boots under the
            // store's folder.
            Assert.Equal(new[] { "Boots" }, folders.GetChildren<ContentFolder>(Folder(site, CatalogSite.StoreId, "Shoes")).Select(x => x.Name));
        }

        [Fact]
        public void ReimportSavesChangedFilesOnlyAndAFullDocumentDropsTheMediaItNoLongerNames()
        {
            var site = SiteWithEntries();
            WriteMedia(site, "a.jpg", "a1");
            WriteMedia(site, "b.jpg", "b1");
            StageMedia(site, StagingType.ProductMedia, "boot", false, "a.jpg", "b.jpg");
            site.Run();
            // Links come back in staging order, a then b.
            var links = Entry(site, "boot").CommerceMediaCollection.Select(x => x.AssetLink).ToArray();
            // Remembers a's blob id to tell whether later runs store a's file again.
            var blobOfA = Media(site, links[0]).BinaryData.ID;

            // A partial document naming only a keeps b linked. Because a is unchanged, its blob
            // stays the same.
            StageMedia(site, StagingType.ProductMedia, "boot", true, "a.jpg");
            site.Run();
            Assert.Equal(links, Entry(site, "boot").CommerceMediaCollection.Select(x => x.AssetLink));
            Assert.Equal(blobOfA, Media(site, links[0]).BinaryData.ID);

            WriteMedia(site, "a.jpg", "a2");
            // A full document with changed content for a updates the same media item and drops b,
            // which it no longer names.
            StageMedia(site, StagingType.ProductMedia, "boot", false, "a.jpg");
            site.Run();
            Assert.Equal(links[0], Entry(site, "boot").CommerceMediaCollection.Single().AssetLink);
            Assert.Equal("a2", Bytes(Media(site, links[0])));
            // b's media item is deleted, not only unlinked.
            Assert.False(site.Get<IContentLoader>().TryGet<CatalogMedia>(links[1], out _));
        }

        [Fact]
        public void MediaThatNoDownloaderCanFetchIsSkipped()
        {
            var site = SiteWithEntries();
            File.WriteAllText(Path.Combine(site.Directory, "outside.jpg"), "outside");
            WriteMedia(site, "present.jpg", "present");
            // A missing file, a path that leaves the media folder, and a name without an extension
            // are each skipped. Only present.jpg is imported.
            StageMedia(site, StagingType.ProductMedia, "boot", false, "missing.jpg", "../outside.jpg", "no-extension", "present.jpg");

            site.Run();

            var media = Media(site, Entry(site, "boot").CommerceMediaCollection.Single().AssetLink);
            Assert.Equal("present.jpg", media.SourceUrl);
        }

        [Fact]
        public void MediaAreDownloadedOverHttp()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Background loop that answers 200 with "served" for /img/front.jpg and 404 with
                // an empty body for anything else.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var found = context.Request.Url.AbsolutePath == "/img/front.jpg";
                        context.Response.StatusCode = found ? 200 : 404;
                        var body = Encoding.UTF8.GetBytes(found ? "served" : "");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                var site = SiteWithEntries();
                // gone.jpg gets a 404 and is skipped, so only front.jpg is linked.
                StageMedia(site, StagingType.ProductMedia, "boot", false, $"http://127.0.0.1:{port}/img/front.jpg", $"http://127.0.0.1:{port}/img/gone.jpg");

                site.Run();

                var media = Media(site, Entry(site, "boot").CommerceMediaCollection.Single().AssetLink);
                // The media name is the last segment of the URL.
                Assert.Equal(new[] { "front.jpg", "served" }, new[] { media.Name, Bytes(media) });
            }
        }

        [Theory]
        [InlineData("store1", "media", "other", true)]
        [InlineData("store2", "other", "media", true)]
        [InlineData("store1", "other", "media", false)]
        public void TheFileSystemDownloaderReadsTheFolderOfTheChannelsStoreElseTheOneWithoutAStore(string store, string storeFolder, string globalFolder, bool found)
        {
            // The single "files" source is replaced by one with a storeId and one without. Cases:
            // store1/media finds the file. store2 does not match the channel, so the global media
            // folder is used and finds it. store1/other is chosen over the global media folder,
            // finds nothing, and the entry stays without media.
            var site = SiteWithEntries(config => config.Replace("<add name=\"files\" mediaPath=\"{dir}/media\" storeId=\"store1\" />",
                $"<add name=\"store\" mediaPath=\"{{dir}}/{storeFolder}\" storeId=\"{store}\" /><add name=\"global\" mediaPath=\"{{dir}}/{globalFolder}\" />"));
            // "other" is created empty, since WriteMedia writes only into media.
            Directory.CreateDirectory(Path.Combine(site.Directory, "other"));
            WriteMedia(site, "front.jpg", "front");
            StageMedia(site, StagingType.ProductMedia, "boot", false, "front.jpg");

            site.Run();

            Assert.Equal(found, Entry(site, "boot").CommerceMediaCollection.Any());
        }

        [Theory]
        [InlineData(FileSystemStorage + "<cloudStorage connectionString=\"UseDevelopmentStorage=true\" containerName=\"media\" />", "Only one storage configuration can be used")]
        [InlineData("", "Missing storage configuration")]
        public void ExactlyOneMediaStorageMustBeConfigured(string storage, string error)
        {
            var site = SiteWithEntries(config => config.Replace(FileSystemStorage, storage));

            var exception = Assert.ThrowsAny<Exception>(() => site.Run());

            // ToString includes inner exceptions, so the message is found even when it is wrapped.
            Assert.Contains(error, exception.ToString());
        }

        [Theory]
        [InlineData(StagingType.ProductMedia, StagingType.ProductMediaDeletion, "boot")]
        [InlineData(StagingType.VariationMedia, StagingType.VariationMediaDeletion, "boot-42")]
        [InlineData(StagingType.CategoryMedia, StagingType.CategoryMediaDeletion, "shoes")]
        public void AMediaDeletionUnlinksAndDeletesTheNamedMedia(StagingType mediaType, StagingType deletionType, string recordId)
        {
            var site = SiteWithEntries();
            WriteMedia(site, "a.jpg", "a");
            WriteMedia(site, "b.jpg", "b");
            StageMedia(site, mediaType, recordId, false, "a.jpg", "b.jpg");
            site.Run();
            var links = Entry(site, recordId).CommerceMediaCollection.Select(x => x.AssetLink).ToArray();

            // A deletion names the parent record and the URL of the media to remove.
            site.Stage(deletionType, "delete-" + recordId, $"{{\"ParentRecordId\":\"{recordId}\",\"Url\":\"a.jpg\"}}", "en");
            site.Run();

            Assert.Equal(links[1], Entry(site, recordId).CommerceMediaCollection.Single().AssetLink);
            var folderMedia = site.Get<IContentLoader>().GetChildren<CatalogMedia>(Folder(site, CatalogSite.StoreId, "Shoes"));
            // Only b is left in the Shoes folder, so a's media item was deleted as well as
            // unlinked.
            Assert.Equal(new[] { links[1] }, folderMedia.Select(x => x.ContentLink));
        }

        [Fact]
        public void AMediaDeletionUnlinksTheMediaFromEachEntryThatSharesIt()
        {
            var site = SiteWithEntries();
            site.Stage(StagingType.Product, "shoe", "{ 'RecordId': 'shoe', 'ProductName': 'Shoe', 'CategoryId': 'shoes', 'Categories': [], 'DefaultProductProperties': [], " +
                "'Relations': [], 'Variations': [{ 'DistinctProductVariantId': 'shoe-40', 'DefaultProductVariationProperties': [] }] }", "en");
            WriteMedia(site, "a.jpg", "a");
            StageMedia(site, StagingType.ProductMedia, "boot", false, "a.jpg");
            site.Run();
            // Links boot's media into shoe by hand, so two entries share one media item.
            var shoe = (ProductContent)((ProductContent)Entry(site, "shoe")).CreateWritableClone();
            shoe.CommerceMediaCollection.Add(new CommerceMedia(Entry(site, "boot").CommerceMediaCollection.Single().AssetLink, "image", "gallery", 0));
            site.Get<IContentRepository>().Save(shoe, SaveAction.Publish, AccessLevel.NoAccess);

            site.Stage(StagingType.ProductMediaDeletion, "delete-boot", "{\"ParentRecordId\":\"boot\",\"Url\":\"a.jpg\"}", "en");
            site.Stage(StagingType.ProductMediaDeletion, "delete-shoe", "{\"ParentRecordId\":\"shoe\",\"Url\":\"a.jpg\"}", "en");
            // Each entry's deletion must clear its own link. After both, neither entry links the
            // media.
            site.Run();

            Assert.Empty(Entry(site, "boot").CommerceMediaCollection);
            Assert.Empty(Entry(site, "shoe").CommerceMediaCollection);
        }

        [Fact]
        public void AChannelFolderWhoseRouteSegmentIsNotTheCatalogsIsReplacedOnceByOneThatMirrorsTheCategoryTree()
        {
            var site = SiteWithEntries();
            var repository = site.Get<IContentRepository>();
            // Creates a folder named after the store with a route segment that differs from the
            // catalog's.
            var stale = repository.GetDefault<ContentFolder>(SiteDefinition.Current.GlobalAssetsRoot);
            stale.Name = CatalogSite.StoreId;
            stale.RouteSegment = "old-store";
            repository.Save(stale, SaveAction.Publish, AccessLevel.NoAccess);
            WriteMedia(site, "front.jpg", "front");
            StageMedia(site, StagingType.ProductMedia, "boot", false, "front.jpg");

            site.Run();
            // A second run must reuse the replacement folder rather than create another one.
            site.Run();

            var channelFolders = repository.GetChildren<ContentFolder>(SiteDefinition.Current.GlobalAssetsRoot).Where(x => x.Name == CatalogSite.StoreId).ToArray();
            // The stale folder is kept beside exactly one new folder whose route segment is
            // store1. Folder(site, StoreId) would throw here because two folders share the name.
            Assert.Equal(new[] { "old-store", "store1" }, channelFolders.Select(x => x.RouteSegment));
            var shoes = repository.GetChildren<ContentFolder>(channelFolders[1].ContentLink).Single(x => x.Name == "Shoes").ContentLink;
            // Media go under Shoes in the new folder, not the stale one.
            Assert.Equal(shoes, Media(site, Entry(site, "boot").CommerceMediaCollection.Single().AssetLink).ParentLink);
        }

        [NodeFact]
        public void MediaAreStoredThroughCloudStorageOnAzurite()
        {
            using (new Azurite())
            {
                // Points cloud storage at Azurite's development storage account.
                var site = SiteWithEntries(config => config.Replace(FileSystemStorage, "<cloudStorage connectionString=\"UseDevelopmentStorage=true\" containerName=\"media\" />"));
                WriteMedia(site, "front.jpg", "front");
                StageMedia(site, StagingType.ProductMedia, "boot", false, "front.jpg");
                site.Run();
                var link = Entry(site, "boot").CommerceMediaCollection.Single().AssetLink;
                var blob = Media(site, link).BinaryData.ID;

                // Staging the same unchanged file again must leave both the bytes and the blob id
                // as they were.
                StageMedia(site, StagingType.ProductMedia, "boot", false, "front.jpg");
                site.Run();

                Assert.Equal(new[] { "front.jpg", "front" }, new[] { Media(site, link).Name, Bytes(Media(site, link)) });
                Assert.Equal(blob, Media(site, link).BinaryData.ID);
            }
        }

        // Staged entries that the run imports before the media: the channel's catalog, categories, a product with a variation, a product kit.
        private static CatalogSite SiteWithEntries(Func<string, string> configure = null)
        {
            var site = new CatalogSite(configure);
            site.StageStore();
            // Categories: shoes at the top with boots under it.
            site.Stage(StagingType.Category, "tree", "{ 'Categories': [{ 'RecordId': 'shoes', 'ParentCategory': null, 'Name': 'Shoes', 'Properties': [] }," +
                "{ 'RecordId': 'boots', 'ParentCategory': 'shoes', 'Name': 'Boots', 'Properties': [] }] }", "en");
            site.Stage(StagingType.Product, "boot", "{ 'RecordId': 'boot', 'ProductName': 'Boot', 'CategoryId': 'shoes', 'Categories': ['shoes'], 'DefaultProductProperties': [], " +
                "'Relations': [], 'Variations': [{ 'DistinctProductVariantId': 'boot-42', 'DefaultProductVariationProperties': [] }] }", "en");
            // The kit's group lists boot-42, the variation staged with boot.
            site.Stage(StagingType.ProductKit, "kit", "{ 'RecordId': 'kit', 'ProductKitName': 'Kit', 'CategoryId': 'shoes', 'Categories': [], 'DefaultProductKitProperties': [], " +
                "'ProductKitGroups': [{ 'GroupName': 'Boot', 'RecordIds': ['boot-42'] }], 'ProductKitToVariationMap': {}, 'Relations': [] }", "en");
            return site;
        }

        private static void StageMedia(CatalogSite site, StagingType type, string recordId, bool partial, params string[] urls)
        {
            // Every URL becomes one media entry with asset type image and group gallery, which the
            // tests assert on.
            var media = urls.Select(url => $"{{\"Url\":\"{url}\",\"AssetType\":\"image\",\"GroupName\":\"gallery\"}}");
            // A new GUID names each staged item, so a record can be staged again across runs
            // without reusing a name.
            site.Stage(type, Guid.NewGuid().ToString(), $"{{\"RecordId\":\"{recordId}\",\"IsPartial\":{(partial ? "true" : "false")},\"Media\":[{string.Join(",", media)}]}}");
        }

        /// <summary>
        /// Files go into the site's media folder, the folder the default file-system downloader
        /// reads.
        /// </summary>
        private static void WriteMedia(CatalogSite site, string name, string content) =>
            File.WriteAllText(Path.Combine(site.Directory, "media", name), content);

        /// <summary>
        /// Looks up by record id plus "_store1". Products, variations, kits and categories all work
        /// as IAssetContainer.
        /// </summary>
        private static IAssetContainer Entry(CatalogSite site, string recordId) =>
            (IAssetContainer)site.Get<IContentLoader>().Get<CatalogContentBase>(site.Get<ReferenceConverter>().GetContentLink(recordId + "_store1"));

        private static CatalogMedia Media(CatalogSite site, ContentReference link) => site.Get<IContentLoader>().Get<CatalogMedia>(link);

        /// <summary>
        /// Walks down from the global assets root one name at a time. Single() throws unless
        /// exactly one child folder has each name.
        /// </summary>
        private static ContentReference Folder(CatalogSite site, params string[] names) =>
            names.Aggregate(SiteDefinition.Current.GlobalAssetsRoot, (parent, name) => site.Get<IContentLoader>().GetChildren<ContentFolder>(parent).Single(x => x.Name == name).ContentLink);

        private static string Bytes(MediaData media)
        {
            using (var reader = new StreamReader(media.BinaryData.OpenRead()))
            {
                return reader.ReadToEnd();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released for the
            // HTTP listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private sealed class NodeFactAttribute : FactAttribute
        {
            public NodeFactAttribute()
            {
                // Looks for a file named node in each PATH directory. If none is found, the test
                // is skipped instead of failing.
                if (!(Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Any(dir => File.Exists(Path.Combine(dir, "node"))))
                {
                    Skip = "node is not installed";
                }
            }
        }

        // Azurite's blob service from tests/Azurite (npm install there), on 127.0.0.1:10000 with a fresh folder; killed on dispose.
        private sealed class Azurite : IDisposable
        {
            private readonly Process _process;

            public Azurite()
            {
                var tests = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the base directory until a folder contains Azurite/package.json,
                // and throws at the file-system root.
                while (!File.Exists(Path.Combine(tests.FullName, "Azurite", "package.json")))
                {
                    tests = tests.Parent ?? throw new InvalidOperationException("tests/Azurite not found");
                }
                var main = Path.Combine(tests.FullName, "Azurite", "node_modules", "azurite", "dist", "src", "blob", "main.js");
                if (!File.Exists(main))
                {
                    throw new InvalidOperationException("Azurite is not installed: npm ci --prefix tests/Azurite");
                }
                // Each instance gets a fresh temporary data folder, so no blobs carry over between
                // runs.
                var location = Path.Combine(Path.GetTempPath(), "azurite-" + Guid.NewGuid().ToString("N"));
                _process = Process.Start(new ProcessStartInfo("node", $"\"{main}\" --blobHost 127.0.0.1 --blobPort 10000 --location \"{location}\" --skipApiVersionCheck --loose")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                });
                _process.OutputDataReceived += (sender, e) => { };
                _process.ErrorDataReceived += (sender, e) => { };
                // Reading both redirected streams asynchronously keeps them drained while node
                // runs.
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                // Polls the blob port every 200 ms. The exception filter stops retrying after 100
                // failed tries or once node has exited, and the connection error then surfaces.
                for (var tries = 0; ; tries++)
                {
                    try
                    {
                        using (new TcpClient("127.0.0.1", 10000))
                        {
                            return;
                        }
                    }
                    catch (SocketException) when (tries < 100 && !_process.HasExited)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
            }

            public void Dispose()
            {
                // Stops node and waits for it to exit, so the port is free for the next instance.
                _process.Kill();
                _process.WaitForExit();
            }
        }
    }
}
