using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace RENNONEX.Core.Logic
{
    /// <summary>
    /// The player's account: balance, credits bet and won (for the return-to-player rule) and in-game time,
    /// saved on the device and kept on the game server. The same "key=value" lines are the saved file, what
    /// is sent to the server and what its login answers.
    /// </summary>
    public class PlayerAccount
    {
        private const string FileName = "account.txt";
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

        private string id = Guid.NewGuid().ToString("N");
        private TimeSpan playTime;
        private bool loginFailed;

        public static PlayerAccount Instance { get; } = new PlayerAccount();

        internal PlayerAccount()
        {
            ServerUrl = Environment.GetEnvironmentVariable("WIZARD_SERVER_URL") ?? "http://127.0.0.1:47811/";
        }

        /// <summary>
        /// The game server's address.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// The share of the credits bet that the player may win back before <see cref="CheckRTP"/> turns false.
        /// </summary>
        public double RtpTarget { get; set; } = 0.95;

        public int Punktekonto { get; set; }

        public long TotalBet { get; set; }

        public long TotalWin { get; set; }

        /// <summary>
        /// True unless the store reports the full version owned.
        /// </summary>
        public bool Trial { get; internal set; } = true;

        /// <summary>
        /// False while the login runs, as it may still change the balance.
        /// </summary>
        public bool Enabled { get; private set; } = true;

        /// <summary>
        /// A trial account needs the server: true once its login failed.
        /// </summary>
        public bool InternetIsNeeded
        {
            get { return Trial && loginFailed; }
        }

        /// <summary>
        /// True while the player's wins are at most the target share of the credits bet.
        /// </summary>
        public static bool CheckRTP
        {
            get { return Instance.WinsWithinTarget; }
        }

        internal bool WinsWithinTarget
        {
            get { return TotalWin <= RtpTarget * TotalBet; }
        }

        public void Update(GameTime gameTime)
        {
            playTime += gameTime.ElapsedGameTime;
        }

        public void LoadFromIsolatedStorage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (store.FileExists(FileName))
                {
                    using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                    {
                        Read(reader.ReadToEnd());
                    }
                }
            }
        }

        public void SaveToIsolatedStorage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(FileName)))
            {
                writer.Write(Write());
            }
        }

        /// <summary>
        /// Logs in and takes what the server keeps for this account; runs on the loading thread.
        /// </summary>
        public void Net_Login()
        {
            Enabled = false;
            try
            {
                Read(Post("login", "id=" + id).GetAwaiter().GetResult());
                loginFailed = false;
            }
            catch (Exception)
            {
                loginFailed = true;
            }
            finally
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Sends the account to the server; <paramref name="wait"/> blocks until it is answered (as before
        /// the app may end). Offline, the next update sends it.
        /// </summary>
        public void Net_UpdateCredits(bool wait = true)
        {
            Task send = Post("credits", Write());
            if (wait)
            {
                try
                {
                    send.Wait();
                }
                catch (AggregateException)
                {
                }
            }
        }

        private async Task<string> Post(string path, string body)
        {
            using (HttpResponseMessage response = await http.PostAsync(new Uri(new Uri(ServerUrl), path), new StringContent(body, Encoding.UTF8)))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        private string Write()
        {
            return string.Format(CultureInfo.InvariantCulture, "id={0}\ncredits={1}\nbet={2}\nwin={3}\ntime={4}\n",
                id, Punktekonto, TotalBet, TotalWin, playTime.Ticks);
        }

        private void Read(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string value = line.Substring(eq + 1).Trim();
                switch (line.Substring(0, eq))
                {
                    case "id": id = value; break;
                    case "credits": Punktekonto = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "bet": TotalBet = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "win": TotalWin = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "time": playTime = TimeSpan.FromTicks(long.Parse(value, CultureInfo.InvariantCulture)); break;
                }
            }
        }
    }
}
