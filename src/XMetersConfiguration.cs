using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Threading;

namespace XMC
{
    public class XMetersConfiguration : INotifyPropertyChanged
    {
        #region private members
        private static string xMetersPublicKey = XMC.Properties.Resources.XMetersPublicKey;
        private const string RegistrationSalt = "REGISTRATION_SALT_PLACEHOLDER";
        private string _registrationEmail = "";
        private string _registrationKey = "";
        private bool _xMetersIsRegistered = false;
        private bool _checkForUpdatesPeriodically = false;
        private double _minimumMeterRefreshRate = 3;
        private Dictionary<string, int> _meterOrder = null;

        #endregion
        #region public members

        public CPUConfig cpuConfig { get; set; }
        public MemoryConfig memoryConfig { get; set; }
        public StorageConfig storageConfig { get; set; }
        public NetworkConfig networkConfig { get; set; }
        public List<string> customColorsList { get; set; }
        public string RegistrationEmail
        {
            get
            {
                return _registrationEmail;
            }

            set
            {
                _registrationEmail = value;
                // The field is assigned before verifying because VerifyRegistration reads the
                // properties, not the value passed in.
                XMetersIsRegistered = VerifyRegistration();
                SpawnFileUpdate();
                OnPropertyChanged();
            }
        }
        public string RegistrationKey
        {
            get
            {
                return _registrationKey;
            }

            set
            {
                _registrationKey = value;
                XMetersIsRegistered = VerifyRegistration();
                SpawnFileUpdate();
                OnPropertyChanged();
            }
        }
        public bool XMetersIsRegistered
        {
            get
            {
                return _xMetersIsRegistered;
            }

            set
            {
                _xMetersIsRegistered = value;
                OnPropertyChanged();
                // Only registering changes the rate. Clearing registration leaves it at 0.1.
                if (_xMetersIsRegistered)
                {
                    MinimumMeterRefreshRate = 0.1;
                }
            }
        }
        public bool CheckForUpdatesPeriodically
        {
            get
            {
                return _checkForUpdatesPeriodically;
            }

            set
            {
                _checkForUpdatesPeriodically = value;
                SpawnFileUpdate();
                OnPropertyChanged();
            }
        }
        public double MinimumMeterRefreshRate
        {
            get
            {
                return _minimumMeterRefreshRate;
            }
            set
            {
                _minimumMeterRefreshRate = value;
                OnPropertyChanged();
            }
        }
        public string VersionString
        {
            get { return Constants.VersionString; }
        }
        public Dictionary<string, int> MeterOrder {
            get
            {
                return _meterOrder;
            }
            set
            {
                _meterOrder = value;
                SpawnFileUpdate();
                OnPropertyChanged();
            }
        }

        public string XMetersConfigPath = Constants.XMetersConfigPath;
        #endregion

        #region ctors

        /// <summary>
        /// This will either load our existing XMeters Configuration file, or create a new config for the user with
        /// some default values.
        /// </summary>
        public XMetersConfiguration()
        {
            if (!Directory.Exists(Constants.XMetersUserDirPath))
            {
                Directory.CreateDirectory(Constants.XMetersUserDirPath);
            }
            bool loaded = false;
            if (File.Exists(XMetersConfigPath))
            {
                try
                {
                    LoadConfigFile(XMetersConfigPath);
                    loaded = true;
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Writing to the event log can itself throw, for example if the source is
                        // not registered, so that error is ignored.
                        System.Diagnostics.EventLog.WriteEntry("XMeters", ex.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                    } catch (Exception) { }
                }
            }
            // A file that fails to parse is overwritten with defaults, so its previous contents
            // are lost.
            if (!loaded) // First run, or a file that can't be read: create a default config
            {
                // Give it default values and put them into place.
                cpuConfig = new CPUConfig();
                memoryConfig = new MemoryConfig();
                storageConfig = new StorageConfig();
                networkConfig = new NetworkConfig();
                customColorsList = new List<string>();
                customColorsList.Add(Constants.SystemAccentColor);
                //this is to make sure the meter instances are created so that they all have some historic data
                //to represent a graph when the user clicks enabled
                cpuConfig.Enabled = cpuConfig.Enabled;
                memoryConfig.Enabled = memoryConfig.Enabled;
                storageConfig.Enabled = storageConfig.Enabled;
                networkConfig.Enabled = networkConfig.Enabled;
                // This must be set before WriteJsonConfig, which indexes the meter order. The
                // setter also schedules a second, debounced write.
                MeterOrder = new Dictionary<string, int>() {
                    { "cpu", 0 },
                    { "storage", 1 },
                    { "network", 2 },
                    { "memory", 3 }
                };
                WriteJsonConfig();
                // Reloading what was just written sends both first-run and existing configs down
                // the same path, which resets the meters and attaches the change handlers.
                LoadConfigFile(XMetersConfigPath);
            }
        }

        private void LoadConfigFile(string configPath)
        {
            JObject config = JObject.Parse(File.ReadAllText(configPath));
            // A missing "meterGroups", group or "name" throws here or on the ToString calls below,
            // and the constructor then falls back to defaults.
            JToken cpuMeterGroup = config["meterGroups"].FirstOrDefault(meterGroup => meterGroup["name"].ToString() == "cpu");
            JToken memoryMeterGroup = config["meterGroups"].FirstOrDefault(meterGroup => meterGroup["name"].ToString() == "memory");
            JToken storageMeterGroup = config["meterGroups"].FirstOrDefault(meterGroup => meterGroup["name"].ToString() == "storage");
            JToken networkMeterGroup = config["meterGroups"].FirstOrDefault(meterGroup => meterGroup["name"].ToString() == "network");
            string cpuConfigJSonElement = cpuMeterGroup.ToString();
            string memoryConfigJSonElement = memoryMeterGroup.ToString();
            string storageConfigJSonElement = storageMeterGroup.ToString();
            string networkConfigJSonElement = networkMeterGroup.ToString();
            // Order comes from each group's position in the array. The backing field is used so
            // loading does not schedule a write.
            _meterOrder = new Dictionary<string, int>()
            {
                { "cpu", ((JArray)config["meterGroups"]).IndexOf(cpuMeterGroup) },
                { "storage", ((JArray)config["meterGroups"]).IndexOf(storageMeterGroup) },
                { "network", ((JArray)config["meterGroups"]).IndexOf(networkMeterGroup) },
                { "memory", ((JArray)config["meterGroups"]).IndexOf(memoryMeterGroup) }
            };
            // Fields are set directly so loading does not trigger SpawnFileUpdate. Registration is
            // verified once both values are in place.
            _registrationEmail = config["registrationEmail"].Value<string>();
            _registrationKey = config["registrationKey"].Value<string>();
            _checkForUpdatesPeriodically = config["checkForUpdates"].Value<bool>();
            XMetersIsRegistered = VerifyRegistration();
            //default to an empty list in case the user upgraded from an older config before this list was introduced
            string customColors = config["customColors"] != null ? config["customColors"].ToString() : "[]";
            cpuConfig = JsonConvert.DeserializeObject<CPUConfig>(cpuConfigJSonElement);
            memoryConfig = JsonConvert.DeserializeObject<MemoryConfig>(memoryConfigJSonElement);
            storageConfig = JsonConvert.DeserializeObject<StorageConfig>(storageConfigJSonElement);
            networkConfig = JsonConvert.DeserializeObject<NetworkConfig>(networkConfigJSonElement);
            customColorsList = JsonConvert.DeserializeObject<List<string>>(customColors);
            // The accent colour is only added while the list has at most 16 entries, so a list of
            // 16 becomes 17.
            if (!customColorsList.Contains(Constants.SystemAccentColor) && customColorsList.Count() <= 16)
            {
                customColorsList.Add(Constants.SystemAccentColor);
                // This writes immediately instead of through the debounce timer.
                WriteJsonConfig(); //plus sign only shows when this is saved to disk
            }

            //this is to make sure the meter instances are created so that they all have some historic data
            //to represent a graph when the user clicks enabled
            cpuConfig.Meters = null;
            memoryConfig.Meters = null;
            storageConfig.Meters = null;
            networkConfig.Meters = null;
            cpuConfig.Enabled = cpuConfig.Enabled;
            memoryConfig.Enabled = memoryConfig.Enabled;
            storageConfig.Enabled = storageConfig.Enabled;
            networkConfig.Enabled = networkConfig.Enabled;
            // Handlers are attached only after deserialization, so values set during load do not
            // cause writes.
            cpuConfig.PropertyChanged += Config_PropertyChanged;
            memoryConfig.PropertyChanged += Config_PropertyChanged;
            storageConfig.PropertyChanged += Config_PropertyChanged;
            networkConfig.PropertyChanged += Config_PropertyChanged;
        }

        #endregion

        #region registration 

        //use md5 hash and append a string for extra protection
        //so a user can't just enter their email and get the reg code easily if they have access to the current build,
        //and also, we can use the hash to confirm if a user used a valid registration for this build when resuming their meters
        string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns every non-ASCII character into '?', so emails that differ only
            // in such characters hash the same.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        //long keys are signatures checked against the public key, short keys use the older hash based registration
        bool VerifyRegistration()
        {
            // A key of 19 characters or fewer uses the hash check. Anything longer is read as a
            // hex-encoded RSA signature.
            if (RegistrationKey.Length > 19)
            {
                var pemData = Convert.FromBase64String(xMetersPublicKey);
                // Invalid hex, or an odd number of characters, gives an empty array rather than an
                // exception. For example, 5 characters make a 2-byte array, and the read at index
                // 4 throws inside the helper.
                byte[] key = StringToByteArray(RegistrationKey);
                RSACryptoServiceProvider provider = PemKeyUtils.DecodeX509PublicKey(pemData);
                byte[] data = Encoding.UTF8.GetBytes(RegistrationEmail);
                // The signature must cover the UTF-8 bytes of the email exactly as stored, hashed
                // with SHA-1.
                return provider.VerifyData(data, CryptoConfig.MapNameToOID("SHA1"), key);
            }
            else
            {
                // The MD5 hex string is 32 uppercase characters and only its last 16 are compared.
                // The entered key is trimmed and its dashes removed, so a key in four
                // dash-separated groups of four (19 characters) matches. The comparison is
                // case-sensitive against the uppercase hash.
                return (CalculateMD5Hash(RegistrationEmail + RegistrationSalt).Substring(16)) == RegistrationKey.Trim().Replace("-", "");
            }
        }

        static byte[] StringToByteArray(string hex)
        {
            try
            {
                int NumberChars = hex.Length;
                // Integer division drops the last character of an odd-length string.
                byte[] bytes = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                return bytes;
            } catch (Exception)
            {
                return new byte[] { };
            }
        }
        #endregion

        #region json handling

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SpawnFileUpdate();
        }

        //dont write for every single change we make to the config as it happens
        private Timer fileUpdateTimer;
        //changes come from the UI thread while the callback runs on a pool thread
        private readonly object fileUpdateLock = new object();
        private void SpawnFileUpdate()
        {
            lock (fileUpdateLock)
            {
                if (fileUpdateTimer != null)
                {
                    //timer already exists for another change we made to the config. Lets cancel the original and start a new countdown
                    fileUpdateTimer.Dispose();
                }
                // This is a one-shot 500 ms timer. Each change restarts it, so a burst of changes
                // produces one write, 500 ms after the last change.
                fileUpdateTimer = new Timer(FileUpdateTimerCallback, null, 500, Timeout.Infinite);
            }
        }

        private void FileUpdateTimerCallback(object state)
        {
            lock (fileUpdateLock)
            {
                // The timer is cleared under the lock, but the write happens outside it, so
                // changes during the write start a fresh countdown.
                fileUpdateTimer?.Dispose();
                fileUpdateTimer = null;
            }
            WriteJsonConfig();
        }


        /// <summary>
        /// Write the json file that serializes all of our meter settings
        /// 
        /// We write json instead of using user.config, since user.config is in a different folder each version
        /// </summary>
        private void WriteJsonConfig()
        {
            JObject config = new JObject();
            config.Add(new JProperty("registrationEmail", RegistrationEmail));
            config.Add(new JProperty("registrationKey", RegistrationKey));
            config.Add(new JProperty("checkForUpdates", CheckForUpdatesPeriodically));
            // Spacing is always written as 3 and never read back when loading.
            config.Add(new JProperty("horizontalSpacing", 3));
            config.Add(new JProperty("verticalSpacing", 3));
            config.Add(new JProperty("customColors", JArray.FromObject(customColorsList)));

            // Meter order values must be a permutation of 0–3. A duplicate overwrites one group
            // and leaves a null slot, and a value outside 0–3 throws before the try block, so that
            // error is not retried.
            JObject[] meterArray = new JObject[4];
            meterArray[_meterOrder["cpu"]] = JObject.FromObject(cpuConfig);
            meterArray[_meterOrder["storage"]] = JObject.FromObject(storageConfig);
            meterArray[_meterOrder["network"]] = JObject.FromObject(networkConfig);
            meterArray[_meterOrder["memory"]] = JObject.FromObject(memoryConfig);
               
            config.Add(new JProperty("meterGroups", meterArray));
            string jsonString = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
            try
            {
                // Writing to a temporary file first means the real config is swapped in whole.
                // File.Replace needs an existing destination, so a first write uses Move.
                File.WriteAllText(XMetersConfigPath + "_temp", jsonString);
                if (File.Exists(XMetersConfigPath)) {
                    File.Replace(XMetersConfigPath + "_temp", XMetersConfigPath, null);
                } else {
                    File.Move(XMetersConfigPath + "_temp", XMetersConfigPath);
                }
                //so when user activates the window again we can reload on demand if necessary
                File.SetLastAccessTime(XMetersConfigPath, DateTime.Now);
            } catch (Exception ex)
            {
                try
                {
                    System.Diagnostics.EventLog.WriteEntry("XMeters", ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception) { }
                // Every failure reschedules another attempt 500 ms later, with no limit on
                // retries.
                SpawnFileUpdate(); //try again after we leave scope and unlock the file
            }
        }

        #endregion
        #region INotify

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            // The handler is copied to a local so a subscriber leaving between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(caller));
            }
        }
        #endregion

    }
}
