/*
 * Agent settings serialized with Newtonsoft.Json. Password and ProxyPassword hold plain text and
 * are marked JsonIgnore, so only their Hash counterparts are written and read. Reading a Hash
 * property encrypts the current plain text through Encryption with a fixed key suffix; setting it
 * decrypts back into the plain property.
 */
using PELDERIX.PrintAgent3.Models.Shared;
using Newtonsoft.Json;
using System;

namespace PELDERIX.PrintAgent3.Models
{
    public class LocalSettings
    {
        /// <summary>
        /// Sets the UId to Guid.Empty, turns proxy off and automatic updates on, and uses the
        /// machine name as the agent name; other strings start null and other flags false.
        /// </summary>
        public LocalSettings()
        {
            UId = Guid.Empty;
            HasProxy = false;
            EnableAutomaticUpdates = true;
            AgentName = Environment.MachineName;
            
        }
        
        public Guid UId { get; set; }
        public string AgentName { get; set; }

        public string Username { get; set; }

        [JsonIgnore]
        public String Password { get; set; }

        public String PasswordHash
        {
            get
            {
                // Null or empty maps to an empty string, so Encrypt never receives null and an
                // empty password round-trips as empty.
                if (String.IsNullOrEmpty(Password))
                {
                    return "";
                }
                // Recomputed on every read; with ECB and a fixed key, the same password yields the
                // same text each time.
                return Encryption.Encrypt(Password, "KEY_SUFFIX_PLACEHOLDER");
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    Password = "";
                } else
                {
                    // A stored value that is not valid Base64 makes this setter throw during
                    // deserialization.
                    Password = Encryption.Decrypt(value, "KEY_SUFFIX_PLACEHOLDER");
                }
            }
        }

        public String AuthToken { get; set; }

        public bool StartMinimised { get; set; }
        public bool StartWhenWindowsStarts { get; set; }
        public bool HasProxy { get; set; }

        public String ProxyServer { get; set; }
        public String ProxyPort { get; set; }
        public String ProxyUsername { get; set; }

        [JsonIgnore]
        public String ProxyPassword { get; set; }
        /// <summary>
        /// Same encrypt-on-read, decrypt-on-write scheme as PasswordHash, applied to ProxyPassword.
        /// </summary>
        public String ProxyPasswordHash { 
            get {
                if (String.IsNullOrEmpty(ProxyPassword))
                {
                    return "";
                }
                return Encryption.Encrypt(ProxyPassword, "KEY_SUFFIX_PLACEHOLDER");
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    ProxyPassword = "";
                }
                else
                {
                    ProxyPassword = Encryption.Decrypt(value, "KEY_SUFFIX_PLACEHOLDER");
                }
            }
        }
        public String ProxyDomain { get; set; }
        public bool EnableAutomaticUpdates { get; set; }
    }
}
