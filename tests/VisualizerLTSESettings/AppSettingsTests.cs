/*
 * Saves settings through the view model and the shared controller, then reads them back through a
 * freshly built controller, as the next start would. Each test gets a copy of the shared table
 * taken when it is constructed. Dispose writes those entries back into the shared table and
 * deletes the registry key, so one run's values don't carry into the next.
 */
using System;
using System.Collections;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;
using Microsoft.Win32;
using Xunit;

namespace com.dormetro.Tests.VisualizerLTSESettings
{
    /// <summary>
    /// The app settings under HKCU\Software\DORMETRO\VisualizerLTSE\AppSettings (Mono's own
    /// registry here). A new controller is what the next start of the program makes.
    /// </summary>
    public class AppSettingsTests : IDisposable
    {
        private const string Key = @"Software\DORMETRO\VisualizerLTSE\AppSettings";
        /// <summary>
        /// Clone makes a new table, so later writes to the shared table leave this snapshot as it
        /// was.
        /// </summary>
        private readonly Hashtable _kept = (Hashtable)VLSettingsController.SharedSettings.AppSettingsHashtable.Clone();

        public void Dispose()
        {
            foreach (DictionaryEntry entry in _kept)
            {
                VLSettingsController.SharedSettings.AppSettingsHashtable[entry.Key] = entry.Value;
            }
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        private static Hashtable NextStart()
        {
            // Passing true lets Activator call the non-public constructor, giving a new controller
            // that loads from the registry instead of the shared one.
            return ((VLSettingsController)Activator.CreateInstance(typeof(VLSettingsController), true)).AppSettingsHashtable;
        }

        [Fact]
        public void PageChoicesAreSavedAndLoadedAtNextStart()
        {
            var page = new VLSettingsViewModel();
            page.FileNameCustomed = "lesson";
            page.CustomDigitFileNameClick.Execute(null);
            page.SoundEffectSnapshot = false;
            page.FilePathAskStatus = true;

            Hashtable settings = NextStart();

            // The stored format is parsed from its text, so the check passes whether it comes back
            // as an enum or as a string.
            Assert.Equal(VLSettingsController.FileNameFormat.Custom, (VLSettingsController.FileNameFormat)Enum.Parse(typeof(VLSettingsController.FileNameFormat), settings[VLSettingsController.SettingsItem.FileNameFormat].ToString()));
            Assert.Equal("lesson", settings[VLSettingsController.SettingsItem.FileNameCustomed]);
            Assert.False(Convert.ToBoolean(settings[VLSettingsController.SettingsItem.SoundEffectSnapshot]));
            Assert.True(Convert.ToBoolean(settings[VLSettingsController.SettingsItem.FilePathAskStatus]));
            // SoundEffectFocus is never set by this test, so it must still come back true.
            Assert.True(Convert.ToBoolean(settings[VLSettingsController.SettingsItem.SoundEffectFocus]));
        }

        [Fact]
        public void UuidMadeAtFirstStartIsKeptAtTheNext()
        {
            // Deleting the key first makes the first controller start with nothing stored, so it
            // has to make the UUID itself.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);

            Hashtable first = NextStart();
            Hashtable second = NextStart();

            Assert.Equal(first[VLSettingsController.SettingsItem.UUID].ToString(), second[VLSettingsController.SettingsItem.UUID].ToString());
        }
    }
}
