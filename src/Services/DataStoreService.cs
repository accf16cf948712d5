/*
 * Saves and loads the add-in's user session, linkbase tree and extension definitions as JSON files
 * through Json.NET, and appends plain-text error lines, all inside one per-user folder. Each save
 * creates that folder when it is missing. The settings, linkbase and extension saves rewrite their
 * whole file, while the log is appended to. When a file is absent, the loads fall back to a
 * default: a new User placed on Globals.ThisAddIn.User, null for the linkbase, and an empty
 * Extension or list for extensions. Extension saves read the full stored list, change it in memory
 * and write all of it back.
 */
using Torrora.Platform.Models.DataModels;
using Torrora.Platform.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrora.Platform.Services
{
    internal static class DataStoreService
    {
        #region User
        /// <summary>
        /// Every file this service writes sits in a "DorneLor" folder under the current user's
        /// local application data, so each Windows user has separate files.
        /// </summary>
        private static readonly string ApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// Writes a new User built from the listed properties rather than the passed object, so
        /// UserId is always stored as an empty string. Any property not copied here is saved with
        /// the value a new User has.
        /// </summary>
        public static void SaveSettingsToFile(User user)
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "settings.paf");
            var fileDirectory = Path.GetDirectoryName(filePath);

            // Directory.CreateDirectory also creates any missing parent folders of the DorneLor
            // folder.
            if (!Directory.Exists(fileDirectory))
            {
                if (fileDirectory != null)
                {
                    Directory.CreateDirectory(fileDirectory);
                }
            }

            var userContent = new User()
            {
                Token = user.Token,
                HasConverter = user.HasConverter,
                AppId = user.AppId,
                ExpireAt = user.ExpireAt,
                RefreshToken = user.RefreshToken,
                EmailAddress = user.EmailAddress,
                UserId = string.Empty
            };
            // File.WriteAllText replaces an existing settings file, so only the most recently
            // saved user is kept.
            var content = JsonConvert.SerializeObject(userContent);
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// Sets Globals.ThisAddIn.User instead of returning a value. If the file is missing, that
        /// property becomes an empty User rather than null.
        /// </summary>
        public static void LoadSettingsFromFile()
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "settings.paf");

            if (!File.Exists(filePath))
            {
                Globals.ThisAddIn.User = new User();
                return;
            }

            var content = File.ReadAllText(filePath);
            Globals.ThisAddIn.User = JsonConvert.DeserializeObject<User>(content);
        }

        /// <summary>
        /// After this call, the next LoadSettingsFromFile produces an empty User.
        /// </summary>
        public static void DeleteSettingsFile()
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "settings.paf");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        #endregion

        #region Linkbase
        public static void SaveLinkbaseTreeToFile(LinkbaseTree linkbaseTree)
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "linkbase.paf");
            var fileDirectory = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(fileDirectory))
            {
                if (fileDirectory != null)
                {
                    Directory.CreateDirectory(fileDirectory);
                }
            }

            var content = JsonConvert.SerializeObject(linkbaseTree);
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// Returns null when no tree has been saved, so callers must handle that case.
        /// </summary>
        public static LinkbaseTree LoadLinkbaseTreeFromFile()
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "linkbase.paf");

            if (!File.Exists(filePath))
            {
                return null;
            }

            var content = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<LinkbaseTree>(content);
        }
        #endregion

        #region Extensions
        /// <summary>
        /// A null id appends data as a new entry with a fresh Guid. A non-null id copies the
        /// editable fields onto the stored entry that has that Id, and leaves every other entry
        /// untouched.
        /// </summary>
        public static void SaveExtensionsToFile(Extension data, Guid? id)
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "extensions.paf");
            var fileDirectory = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(fileDirectory))
            {
                if (fileDirectory != null)
                {
                    Directory.CreateDirectory(fileDirectory);
                }
            }

            if (!id.HasValue)
            {
                var existingExtensions = LoadAllExtensionsFromFile();

                // The Guid is written onto the caller's object, so after the call data.Id
                // identifies the stored entry.
                data.Id = Guid.NewGuid();

                existingExtensions.Add(data);

                var content = JsonConvert.SerializeObject(existingExtensions);
                File.WriteAllText(filePath, content);
            }
            else
            {
                var existingExtensions = LoadAllExtensionsFromFile();
                var item = existingExtensions.FirstOrDefault(x => x.Id == id);

                // If no stored entry has this id, the method returns without writing, so the file
                // stays unchanged and no error is raised.
                if (item == null) return;

                // Only these fields are copied. The stored entry keeps its Id and any other
                // properties with their saved values.
                item.BalanceTypeSelectedItem = data.BalanceTypeSelectedItem;
                item.IsDefaultMemberChecked = data.IsDefaultMemberChecked;
                item.IsTypedMemberChecked = data.IsTypedMemberChecked;
                item.ItemTypeSelectedItem = data.ItemTypeSelectedItem;
                item.LabelTypeSelectedItem = data.LabelTypeSelectedItem;
                item.LabelsList = data.LabelsList;
                item.NameValue = data.NameValue;
                item.NarrowerElementsList = data.NarrowerElementsList;
                item.PeriodTypeSelectedItem = data.PeriodTypeSelectedItem;
                item.SubstitutionGroupSelectedItem = data.SubstitutionGroupSelectedItem;
                item.WiderElementValue = data.WiderElementValue;

                var content = JsonConvert.SerializeObject(existingExtensions);
                File.WriteAllText(filePath, content);
            }
        }

        /// <summary>
        /// A null id, a missing file and an unknown id all produce a new Extension, so the caller
        /// gets an empty entry in each of these cases.
        /// </summary>
        public static Extension LoadExtensionsFromFile(Guid? id)
        {
            if (!id.HasValue)
            {
                return new Extension();
            }

            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "extensions.paf");

            if (!File.Exists(filePath))
            {
                return new Extension();
            }

            var content = File.ReadAllText(filePath);

            var extensions = JsonConvert.DeserializeObject<List<Extension>>(content);
            var extension = extensions.FirstOrDefault(x => x.Id == id);

            return extension ?? new Extension();
        }

        /// <summary>
        /// Returning an empty list when no file exists is what lets SaveExtensionsToFile add the
        /// very first entry.
        /// </summary>
        public static List<Extension> LoadAllExtensionsFromFile()
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "extensions.paf");

            if (!File.Exists(filePath))
            {
                return new List<Extension>();
            }

            var content = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<List<Extension>>(content);
        }
        #endregion

        /// <summary>
        /// Each call appends one record: DateTime.Now formatted by the current culture, then "::",
        /// then the text and a line feed. For example, "Timeout" becomes the current time followed
        /// by "::Timeout". Text that contains line breaks spreads across several lines.
        /// </summary>
        public static void LogErrorToFile(string errorContent)
        {
            var filePath = Path.Combine(ApplicationDataPath, "DorneLor", "error.log");
            var fileDirectory = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(fileDirectory))
            {
                if (fileDirectory != null)
                {
                    Directory.CreateDirectory(fileDirectory);
                }
            }

            File.AppendAllText(filePath, $"{DateTime.Now}::{errorContent}\n");
        }
    }
}
