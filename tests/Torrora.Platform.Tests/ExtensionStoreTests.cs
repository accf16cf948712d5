/*
 * Tests how DataStoreService keeps user-made extensions in extensions.paf under the test run's
 * data folder. Entries saved with a null id get fresh ids. Saving with an existing id replaces
 * that one entry, and an unknown id changes nothing. xUnit builds a new class instance for each
 * test, so the constructor's delete gives every test an empty store.
 */
using System;
using System.IO;
using System.Linq;
using Torrora.Platform.Models;
using Torrora.Platform.Services;
using Xunit;

namespace Torrora.Platform.Tests
{
    public class ExtensionStoreTests
    {
        private static readonly string ExtensionsFile = Path.Combine(AddInHost.DataFolder, "DorneLor", "extensions.paf");

        public ExtensionStoreTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ExtensionsFile));
            File.Delete(ExtensionsFile);
        }

        [Fact]
        public void NewExtensionsGetIdsAndSavingWithAnIdChangesOnlyThatEntry()
        {
            var revenue = new Extension { NameValue = "Revenue", PeriodTypeSelectedItem = "duration" };
            DataStoreService.SaveExtensionsToFile(revenue, null);
            DataStoreService.SaveExtensionsToFile(new Extension { NameValue = "Goodwill" }, null);
            var saved = DataStoreService.LoadAllExtensionsFromFile();

            // Counting distinct non-empty ids gives 2 only if each save with a null id received
            // its own new id.
            Assert.Equal(2, saved.Select(e => e.Id).Distinct().Count(id => id != Guid.Empty));

            var id = saved.Single(e => e.NameValue == "Revenue").Id;
            // The Id set on the passed extension is not kept, because the stored entry keeps the
            // id given as the second argument, as checked below.
            DataStoreService.SaveExtensionsToFile(new Extension { NameValue = "Net revenue", IsTypedMemberChecked = true, Id = Guid.NewGuid() }, id);

            var changed = DataStoreService.LoadExtensionsFromFile(id);
            Assert.Equal("Net revenue", changed.NameValue);
            Assert.True(changed.IsTypedMemberChecked);
            // The replacement is whole: the period type saved earlier is gone rather than merged
            // in.
            Assert.Null(changed.PeriodTypeSelectedItem);
            Assert.Equal(id, changed.Id);
            Assert.Equal(new[] { "Goodwill", "Net revenue" }, DataStoreService.LoadAllExtensionsFromFile().Select(e => e.NameValue).OrderBy(n => n));
        }

        [Fact]
        public void UnknownOrMissingIdsWriteNothingAndLoadEmpty()
        {
            DataStoreService.SaveExtensionsToFile(new Extension { NameValue = "Goodwill" }, null);
            var before = File.ReadAllText(ExtensionsFile);

            // A Guid that matches no entry must leave the file text exactly as it was.
            DataStoreService.SaveExtensionsToFile(new Extension { NameValue = "Other" }, Guid.NewGuid());

            Assert.Equal(before, File.ReadAllText(ExtensionsFile));
            // Loading with a null or unknown id gives an empty Extension rather than null.
            Assert.Null(DataStoreService.LoadExtensionsFromFile(null).NameValue);
            Assert.Null(DataStoreService.LoadExtensionsFromFile(Guid.NewGuid()).NameValue);
        }
    }
}
