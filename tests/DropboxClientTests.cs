/*
 * Runs xUnit integration tests of DropboxClient against a local Python server, which the
 * DropboxStandIn class fixture starts once for all tests in the class. The server is restarted
 * only when a test needs its open chunked uploads forgotten. xUnit builds a new DropboxClientTests
 * instance for each test, each with its own client, a temporary local folder and a freshly saved
 * login. Tests create data with WriteFile, await event-completed calls through WaitComplete and
 * compare files byte for byte. The fixture sets the machine's token file aside at start and
 * restores or deletes what the tests wrote at the end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixtelin.Dropbox;
using Xunit;

namespace Ixtelin.Tests
{
    /// <summary>
    /// Starts the Dropbox API v1 stand-in (stubs/dropbox_stub.py) on the port that the tests' App.config
    /// points the client at, and removes what the tests leave in CommonApplicationData.
    /// </summary>
    public class DropboxStandIn : IDisposable
    {
        /// <summary>
        /// The token the server accepts (--token). The test constructor saves it as the account's
        /// login; any other token, as in RevokedToken_AccessTokenTimeOut_SessionCleared, is
        /// expected to be refused.
        /// </summary>
        public const string Token = "stand-in-token";
        /// <summary>
        /// The server quota is 64 × 1024 × 1024 = 67,108,864 bytes, passed as --quota.
        /// GetAccountInfo must report it as TotalSpace, and the over-quota test creates a file one
        /// byte larger.
        /// </summary>
        public const long Quota = 64 * 1024 * 1024;
        public static readonly string Booster = Path.Combine(MachineState.IxtelinFolder, "GameBooster2");
        private static readonly string TokenFile = Path.Combine(Booster, "Dropbox.xml");
        /// <summary>
        /// Server storage for this fixture. The GUID keeps it apart from other runs, and Dispose
        /// deletes it.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "dropbox-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured when the fixture is built, before any test writes. Dispose deletes the whole
        /// GameBooster2 folder only if it did not exist at this point.
        /// </summary>
        private readonly bool boosterExisted = Directory.Exists(Booster);
        private Process server;

        public DropboxStandIn()
        {
            // The token file is set aside before the server starts and before any test saves a
            // login, so that PutBack in Dispose can restore it.
            MachineState.SetAside(TokenFile);
            Start();
        }

        /// <summary>
        /// Stops the server and starts it again: chunked uploads in progress are forgotten, as when they expire.
        /// </summary>
        public void Restart()
        {
            // Kill followed by WaitForExit frees the port before Start binds it again.
            server.Kill();
            server.WaitForExit();
            Start();
        }

        private void Start()
        {
            // Walks up parent folders from the test output folder until it reaches the one that
            // contains stubs/dropbox_stub.py.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "dropbox_stub.py"))) dir = Path.GetDirectoryName(dir);
            // The port is read from the Dropbox.ApiBase URL in App.config, so the server listens
            // where the client sends its requests.
            int port = new Uri(ConfigurationManager.AppSettings["Dropbox.ApiBase"]).Port;
            server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" --port {2} --quota {3} --token {4}",
                Path.Combine(dir, "stubs", "dropbox_stub.py"), Folder, port, Quota, Token)) { UseShellExecute = false, RedirectStandardOutput = true });
            // Waits for the server's first stdout line, which must echo the port, before any test
            // talks to the server.
            Assert.Equal(port.ToString(), server.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            // The server is stopped first, then its storage folder is deleted.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Folder, true);
            // If GameBooster2 is new, everything the tests wrote under it is removed, including
            // the token and bind-time files. Otherwise only the token file is deleted and the
            // set-aside one is put back.
            if (!boosterExisted) Directory.Delete(Booster, true);
            else
            {
                File.Delete(TokenFile);
                MachineState.PutBack(TokenFile);
            }
            MachineState.RemoveIxtelinFolderIfLeftEmpty();
        }
    }

    /// <summary>
    /// The Dropbox client (001) against the stand-in, logged in as DropboxProperty.Save does,
    /// and what the booster keeps beside it: game start times per account and the sync info of a game's saves.
    /// </summary>
    public class DropboxClientTests : IClassFixture<DropboxStandIn>, IDisposable
    {
        private const string Account = "gamer@example.com";
        /// <summary>
        /// Each test gets its own client, so event handlers that one test attaches never reach
        /// another.
        /// </summary>
        private readonly DropboxClient client = new DropboxClient(Account, "app-key", "app-secret", "http://127.0.0.1/callback");
        private readonly string local = Path.Combine(Path.GetTempPath(), "dropbox-local-" + Guid.NewGuid().ToString("N"));

        private readonly DropboxStandIn standIn;

        public DropboxClientTests(DropboxStandIn standIn)
        {
            this.standIn = standIn;
            Directory.CreateDirectory(local);
            // Every test starts logged in with the server's token. A test that logs out or changes
            // the token affects only itself, because this runs again before the next test.
            DropboxProperty.Save(Account, DropboxStandIn.Token, "1");
        }

        public void Dispose()
        {
            Directory.Delete(local, true);
        }

        private string WriteFile(string relativePath, int size)
        {
            string path = Path.Combine(local, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] data = new byte[size];
            // Seeding with the size makes the content repeatable per size: every 1000-byte file in
            // any test holds the same bytes.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Attaches to HttpSendComplete before calling start, so a completion raised inside start
        /// is not missed. TrySetResult ignores any later completion. The test fails if nothing
        /// completes within two minutes.
        /// </summary>
        private HttpSendResult WaitComplete(Action start)
        {
            var done = new TaskCompletionSource<HttpSendResult>();
            client.HttpSendComplete += (s, result) => done.TrySetResult(result);
            start();
            Assert.True(done.Task.Wait(TimeSpan.FromMinutes(2)), "HttpSendComplete not raised");
            return done.Task.Result;
        }

        private void AssertSameFile(string expected, string actual)
        {
            // Compares whole contents, so a leftover tail from an older, longer file would also
            // fail.
            Assert.Equal(File.ReadAllBytes(expected), File.ReadAllBytes(actual));
        }

        [Fact]
        public void Login_ThenClearSession_LogsOut()
        {
            // Both the client and DropboxProperty see the login saved by the constructor.
            Assert.True(client.IsLogin(Account));
            Assert.True(DropboxProperty.isLogin(Account));
            Assert.Equal(DropboxStandIn.Token, DropboxProperty.Get(Account).strAccessToken);

            bool cleared = false;
            client.SessionCleared += (s, e) => cleared = true;
            // SessionCleared must be raised before ClearSession returns, since cleared is checked
            // right after.
            client.ClearSession();

            Assert.True(cleared);
            Assert.False(client.IsLogin(Account));
            // After logout, the account's entry remains but its access token is emptied.
            Assert.Equal(string.Empty, DropboxProperty.Get(Account).strAccessToken);

            // Logs in again and clears through DropboxProperty's per-account overload, which must
            // also log out.
            DropboxProperty.Save(Account, DropboxStandIn.Token, "1");
            DropboxProperty.ClearSession(Account);
            Assert.False(DropboxProperty.isLogin(Account));
        }

        [Fact]
        public async Task GetAccountInfo_QuotaFromServer()
        {
            // Uploading 1000 bytes first makes UsedSpace at least 1000, whatever other tests left
            // on the shared server.
            client.UploadFile("dropbox", "/quota/save.dat", WriteFile("save.dat", 1000));
            HttpSendResult<AccountInfo> info = client.GetAccountInfo();
            // The awaited variant must report the same TotalSpace.
            HttpSendResult<AccountInfo> infoAsync = await client.GetAccountInfoSync();

            Assert.Equal(ResultType.Succeed, info.status);
            Assert.Equal(DropboxStandIn.Quota, info.Data.TotalSpace);
            Assert.True(info.Data.UsedSpace >= 1000);
            // FreeSpace must equal TotalSpace minus UsedSpace. With only this file stored, that is
            // 67,108,864 − 1000 = 67,107,864.
            Assert.Equal(info.Data.TotalSpace - info.Data.UsedSpace, info.Data.FreeSpace);
            Assert.Equal(info.Data.TotalSpace, infoAsync.Data.TotalSpace);
        }

        [Fact]
        public async Task FolderOperations_CreateMoveDeleteAndMetaData()
        {
            Assert.Equal(HttpSendErrorCode.Success, client.CreateFolder("dropbox", "/ops/a").nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, client.UploadFile("dropbox", "/ops/a/save.dat", WriteFile("save.dat", 1000)).nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, client.MovePath("dropbox", "/ops/a", "/ops/b").nErrorCode);

            // After /ops/a is moved to /ops/b, exactly one entry remains under /ops, which
            // Single() checks.
            MetaDataInfo folder = client.GetMetaData("dropbox", "/ops").Data.Single();
            Assert.True(folder.isDir);
            Assert.Equal("/ops/b", folder.FilePath);
            MetaDataInfo file = client.GetMetaData("dropbox", "/ops/b/save.dat").Data.Single();
            Assert.False(file.isDir);
            Assert.Equal(1000, file.FileSize);

            Assert.Equal(HttpSendErrorCode.Success, client.DeletePath("dropbox", "/ops/b").nErrorCode);
            // Deleting a folder removes its contents too. Both the deleted path and the moved-away
            // path must report MetadataNotFound.
            Assert.Equal(HttpSendErrorCode.MetadataNotFound, client.GetMetaData("dropbox", "/ops/b").nErrorCode);
            Assert.Equal(HttpSendErrorCode.MetadataNotFound, (await client.GetMetaDataSync("dropbox", "/ops/a")).nErrorCode);
        }

        [Fact]
        public void UploadAndDownloadFile_SameBytes()
        {
            // A 100 KiB (102,400-byte) file goes through the non-chunked upload.
            string file = WriteFile("up/save.dat", 100 * 1024);
            Assert.Equal(HttpSendErrorCode.Success, client.UploadFile("dropbox", "/files/save.dat", file).nErrorCode);
            WriteFile("down/save.dat", 200 * 1024); // an older, longer save in its place is overwritten whole
            // DownLoadFile takes a local folder and names the file after the remote one, so the
            // result lands at down/save.dat.
            Assert.Equal(HttpSendErrorCode.Success, client.DownLoadFile("dropbox", "/files/save.dat", Path.Combine(local, "down")).nErrorCode);
            AssertSameFile(file, Path.Combine(local, "down", "save.dat"));

            var progress = new List<int>();
            // Progress from both event-completed transfers goes into one list. Each transfer must
            // end at exactly 100, and no value may exceed 100.
            client.HttpSendProgress += (s, e) => progress.Add(e.ProgressPercentage);
            Assert.Equal(HttpSendErrorCode.Success, WaitComplete(() => client.UploadFileSync("dropbox", "/files/async.dat", file)).nErrorCode);
            Assert.Equal(100, progress.Last());
            Assert.Equal(HttpSendErrorCode.Success, WaitComplete(() => client.DownLoadFileSync("dropbox", "/files/async.dat", Path.Combine(local, "down"))).nErrorCode);
            AssertSameFile(file, Path.Combine(local, "down", "async.dat"));
            Assert.Equal(100, progress.Last());
            Assert.True(progress.Max() <= 100);
        }

        [Fact]
        public void ChunkedUploadFile_OverOneMegabyte_DownloadsSameBytes()
        {
            // The file is 2 × 1,048,576 + 12,345 = 2,109,497 bytes. The last argument false starts
            // a fresh upload; the cancel test passes true to resume one.
            string file = WriteFile("big.dat", 2 * 1024 * 1024 + 12345);
            Assert.Equal(HttpSendErrorCode.Success, client.ChunkedUploadFile("dropbox", "/chunked/big.dat", file, false).nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, client.DownLoadFile("dropbox", "/chunked/big.dat", Path.Combine(local, "down")).nErrorCode);
            AssertSameFile(file, Path.Combine(local, "down", "big.dat"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UploadDirectory_ThenDownloadDirectory_SameTree(bool chunked)
        {
            // Each theory case uses its own game name, so the two runs do not collide on the
            // shared server.
            string game = chunked ? "GameChunked" : "Game";
            // The sync info is written as <game>.xml beside the saves. The directory download
            // needs it remotely (see DownloadDirectory_WithoutSyncInfo_Fails) but must not copy it
            // down.
            var info = new GameSaveSyncInfo("1", game, DateTime.Now, DateTime.Now, 0);
            string[] files = { "slot1.sav", Path.Combine("profile", chunked ? "big.sav" : "slot2.sav") };
            WriteFile(Path.Combine(game, files[0]), 3000);
            // In the chunked case, the nested file is 4 × 1,048,576 + 100 = 4,194,404 bytes.
            WriteFile(Path.Combine(game, files[1]), chunked ? 4 * 1024 * 1024 + 100 : 5000);
            File.WriteAllText(Path.Combine(local, game, game + ".xml"), info.ToString());

            HttpSendResult up = WaitComplete(() =>
            {
                if (chunked) client.ChunkedUpLoadDirecroryAsync("dropbox", "/saves/" + game, Path.Combine(local, game), false);
                else client.UpLoadDirecrorySync("dropbox", "/saves/" + game, Path.Combine(local, game));
            });
            Assert.Equal(HttpSendErrorCode.Success, up.nErrorCode);
            // No /saves/<game>_temp folder may remain after a successful upload.
            Assert.Equal(HttpSendErrorCode.MetadataNotFound, client.GetMetaData("dropbox", "/saves/" + game + "_temp").nErrorCode);

            string down = Path.Combine(local, "down");
            Assert.Equal(HttpSendErrorCode.Success, WaitComplete(() => client.DownLoadDirecrorySync("dropbox", "/saves/" + game, down)).nErrorCode);
            // Files keep their relative paths, including profile/, under the download folder.
            foreach (string file in files)
                AssertSameFile(Path.Combine(local, game, file), Path.Combine(down, file));
            // The game's .xml sync info stays remote and is not written into the download folder.
            Assert.False(File.Exists(Path.Combine(down, game + ".xml")));
        }

        [Fact]
        public void EmptyRemoteFolder_DownloadAndResumedUpload_Succeed()
        {
            // The Empty game holds only its sync info and an empty subfolder, none. The download
            // must still succeed and recreate that empty folder.
            File.WriteAllText(Path.Combine(local, "Empty.xml"), new GameSaveSyncInfo("1", "Empty", DateTime.Now, DateTime.Now, 0).ToString());
            Assert.Equal(HttpSendErrorCode.Success, client.UploadFile("dropbox", "/saves/Empty/Empty.xml", Path.Combine(local, "Empty.xml")).nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, client.CreateFolder("dropbox", "/saves/Empty/none").nErrorCode);
            string down = Path.Combine(local, "down");
            Assert.Equal(HttpSendErrorCode.Success, WaitComplete(() => client.DownLoadDirecrorySync("dropbox", "/saves/Empty", down)).nErrorCode);
            Assert.True(Directory.Exists(Path.Combine(down, "none")));

            WriteFile(Path.Combine("Resume", "slot1.sav"), 3000);
            Directory.CreateDirectory(Path.Combine(local, "Resume", "none"));
            // A /saves/Resume_temp folder already exists before the upload. Passing true must
            // still finish with slot1.sav at its full 3000 bytes in /saves/Resume.
            Assert.Equal(HttpSendErrorCode.Success, client.CreateFolder("dropbox", "/saves/Resume_temp/none").nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, WaitComplete(() => client.ChunkedUpLoadDirecroryAsync("dropbox", "/saves/Resume", Path.Combine(local, "Resume"), true)).nErrorCode);
            Assert.Equal(3000, client.GetMetaData("dropbox", "/saves/Resume/slot1.sav").Data.Single().FileSize);
        }

        [Fact]
        public void UploadDirectory_OverQuota_SpaceNotEnough()
        {
            // SetLength gives the file Quota + 1 = 67,108,865 bytes without writing them one by
            // one.
            using (var stream = File.Create(Path.Combine(local, "huge.sav"))) stream.SetLength(DropboxStandIn.Quota + 1);

            // The local folder holds only huge.sav here. The upload must fail with SpaceNotEnough
            // and leave no _temp folder behind.
            Assert.Equal(HttpSendErrorCode.SpaceNotEnough, WaitComplete(() => client.UpLoadDirecrorySync("dropbox", "/saves/Huge", local)).nErrorCode);
            Assert.Equal(HttpSendErrorCode.MetadataNotFound, client.GetMetaData("dropbox", "/saves/Huge_temp").nErrorCode);
        }

        [Fact]
        public void DownloadDirectory_WithoutSyncInfo_Fails()
        {
            // The remote folder holds a save but no NoInfo.xml sync info, so the directory
            // download must fail with MetadataNotFound.
            Assert.Equal(HttpSendErrorCode.Success, client.UploadFile("dropbox", "/saves/NoInfo/slot1.sav", WriteFile("slot1.sav", 10)).nErrorCode);

            HttpSendResult result = WaitComplete(() => client.DownLoadDirecrorySync("dropbox", "/saves/NoInfo", Path.Combine(local, "down")));

            Assert.Equal(HttpSendErrorCode.MetadataNotFound, result.nErrorCode);
        }

        [Fact]
        public void NotLoggedIn_UnAuthorize()
        {
            // After DropboxProperty.ClearSession(), every request kind, sync or event-completed,
            // must fail with UnAuthorize.
            DropboxProperty.ClearSession();

            Assert.Equal(HttpSendErrorCode.UnAuthorize, client.GetAccountInfo().nErrorCode);
            Assert.Equal(HttpSendErrorCode.UnAuthorize, client.CreateFolder("dropbox", "/x").nErrorCode);
            Assert.Equal(HttpSendErrorCode.UnAuthorize, WaitComplete(() => client.UpLoadDirecrorySync("dropbox", "/x", local)).nErrorCode);
        }

        [Fact]
        public void EmptyArgument_FileIllegal()
        {
            string file = WriteFile("save.dat", 10);

            // An empty remote path, an empty local file or an empty local folder must each yield
            // FileIllegal.
            Assert.Equal(HttpSendErrorCode.FileIllegal, client.UploadFile("dropbox", "", file).nErrorCode);
            Assert.Equal(HttpSendErrorCode.FileIllegal, client.ChunkedUploadFile("dropbox", "/x", "", false).nErrorCode);
            Assert.Equal(HttpSendErrorCode.FileIllegal, client.DownLoadFile("dropbox", "/x", "").nErrorCode);
            Assert.Equal(HttpSendErrorCode.FileIllegal, WaitComplete(() => client.DownLoadDirecrorySync("dropbox", "", local)).nErrorCode);
        }

        [Fact]
        public void RevokedToken_AccessTokenTimeOut_SessionCleared()
        {
            // The server was not started with this token. The first request must report
            // AccessTokenTimeOut, raise SessionCleared and log the client out.
            DropboxProperty.Save(Account, "revoked-token", "1");
            bool cleared = false;
            client.SessionCleared += (s, e) => cleared = true;

            Assert.Equal(HttpSendErrorCode.AccessTokenTimeOut, client.GetAccountInfo().nErrorCode);
            Assert.True(cleared);
            Assert.False(client.IsLogin(Account));
        }

        [Fact]
        public void CancelDuringUpload_Canceled_ThenChunkedUploadContinues()
        {
            string file = WriteFile("cancel.dat", 3 * 1024 * 1024);
            // Cancelling on the first progress report makes each event-completed upload of the 3
            // MiB file end as Canceled.
            client.HttpSendProgress += (s, e) => client.CancelAnsyFile();

            Assert.Equal(ResultType.Canceled, WaitComplete(() => client.UploadFileSync("dropbox", "/cancel/a.dat", file)).status);
            Assert.Equal(ResultType.Canceled, WaitComplete(() => client.ChunkedUploadFileAsync("dropbox", "/cancel/b.dat", file, false)).status);
            // The cancelled uploads must leave nothing visible under /cancel.
            Assert.Equal(HttpSendErrorCode.MetadataNotFound, client.GetMetaData("dropbox", "/cancel").nErrorCode);

            // Called after each cancelled run and before the next transfer.
            client.ResetEvent();
            // Passing true resumes the cancelled chunked upload of b.dat, and the downloaded bytes
            // must match the original.
            Assert.Equal(HttpSendErrorCode.Success, client.ChunkedUploadFile("dropbox", "/cancel/b.dat", file, true).nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, client.DownLoadFile("dropbox", "/cancel/b.dat", Path.Combine(local, "down")).nErrorCode);
            AssertSameFile(file, Path.Combine(local, "down", "b.dat"));

            // A resumed upload whose upload_id the server no longer knows starts over.
            client.HttpSendProgress += (s, e) => client.CancelAnsyFile();
            // A second cancel handler is added while the first is still attached, and it cancels
            // the chunked upload of c.dat.
            Assert.Equal(ResultType.Canceled, WaitComplete(() => client.ChunkedUploadFileAsync("dropbox", "/cancel/c.dat", file, false)).status);
            standIn.Restart();
            client.ResetEvent();
            Assert.Equal(HttpSendErrorCode.Success, client.ChunkedUploadFile("dropbox", "/cancel/c.dat", file, true).nErrorCode);
            Assert.Equal(HttpSendErrorCode.Success, client.DownLoadFile("dropbox", "/cancel/c.dat", Path.Combine(local, "down")).nErrorCode);
            AssertSameFile(file, Path.Combine(local, "down", "c.dat"));
        }

        [Fact]
        public void BindTime_SaveThenGet_PerGame()
        {
            // A unique account name gives a fresh bind-time file, which finally deletes from
            // GameBooster2/GameSaves.
            string account = "bind-" + Guid.NewGuid().ToString("N");
            DateTime first = new DateTime(2024, 5, 1, 10, 0, 0), second = new DateTime(2024, 5, 2, 11, 0, 0);
            try
            {
                DropboxEvneliaBindTime.Save(account, "GameA", first);
                DropboxEvneliaBindTime.Save(account, "GameB", first);
                // Saving GameA again replaces its time rather than adding a second one. GameB
                // keeps its own time, and a game never saved gives null.
                DropboxEvneliaBindTime.Save(account, "GameA", second);

                Assert.Equal(second, DropboxEvneliaBindTime.Get(account, "GameA"));
                Assert.Equal(first, DropboxEvneliaBindTime.Get(account, "GameB"));
                Assert.Null(DropboxEvneliaBindTime.Get(account, "GameC"));
            }
            finally
            {
                // Only this file is deleted. If the tests created GameBooster2, the fixture's
                // Dispose removes the rest.
                File.Delete(Path.Combine(DropboxStandIn.Booster, "GameSaves", account + ".xml"));
            }
        }

        [Fact]
        public void GameSaveSyncInfo_XmlRoundTrip()
        {
            // 123,456,789,012 is beyond int's maximum of 2,147,483,647, so the round trip proves
            // GameSavesSize is kept as a long.
            var info = new GameSaveSyncInfo("42", "Game", new DateTime(2024, 5, 1, 10, 0, 0), new DateTime(2024, 4, 30, 9, 0, 0), 123456789012);

            var read = new GameSaveSyncInfo(info.ToString());

            // All five fields are compared in one array, so a failure shows every value at once.
            Assert.Equal(new object[] { "42", "Game", info.SyncedDateTime, info.SyncedSavesDateTime, 123456789012L },
                new object[] { read.UID, read.GameName, read.SyncedDateTime, read.SyncedSavesDateTime, read.GameSavesSize });

            // Null times must come back as null through ToString and the string constructor, not
            // as a default date.
            read = new GameSaveSyncInfo(new GameSaveSyncInfo("42", "Game", null, null, 0).ToString());
            Assert.Null(read.SyncedDateTime);
            Assert.Null(read.SyncedSavesDateTime);
        }
    }
}
