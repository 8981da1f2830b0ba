/*
 * Checks that SettingsModel and CompanyDetailsConfigModel save their data and load it again, and
 * checks HelperMethods.IsValidEmailAddress on a few addresses. The settings test clears the cached
 * settings by reflection so that the next read must come from the file, then deletes that file.
 */
using System.Reflection;
using BrinoRix.Model;
using Xunit;

namespace BrinoRix.Tests
{
    /// <summary>
    /// The settings and company details files have fixed Windows paths; here such a path is a file
    /// name with backslashes in the test's working folder.
    /// </summary>
    public class SettingsAndDetailsTests
    {
        [Fact]
        public void ASavedSettingIsLoadedAgain()
        {
            try
            {
                SettingsModel.LoadedSettings.SetLastLoadedSession("Ada", Charger.TwentyAmp);
                SettingsModel.LoadedSettings.SetShowLegacyLimitsPrompt(false);
                // Nulling the private static loadedSettings field discards the cached object, so
                // the asserts below see what the next LoadedSettings access loads, not the values
                // just set in memory.
                typeof(SettingsModel).GetField("loadedSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

                Assert.Equal("Ada", SettingsModel.LoadedSettings.LastLoadedUser);
                Assert.Equal(Charger.TwentyAmp, SettingsModel.LoadedSettings.LastLoadedCharger);
                Assert.False(SettingsModel.LoadedSettings.ShowLegacyLimitsPrompt);
            }
            finally
            {
                // This runs even when an assert fails, so the settings file does not carry over
                // into later runs.
                System.IO.File.Delete(GlobalData.DefaultGALRETIASettingsFilePath);
            }
        }

        [Fact]
        public void CompanyDetailsAreSavedFetchedAndForgotten()
        {
            CompanyDetailsConfigModel details = CompanyDetailsConfigModel.INSTANCE;

            Assert.True(details.SaveCompanyDetails(new CompanyDetailsModel("Cells Ltd", "lab@cells.example")));
            CompanyDetailsModel fetched = details.FetchCompanyDetails();
            Assert.Equal(("Cells Ltd", "lab@cells.example"), (fetched.CompanyName, fetched.CompanyEmail));

            // After forgetting, fetching still gives a details object, but with an empty company
            // name.
            details.ForgetCompanyDetails();
            Assert.Equal(string.Empty, details.FetchCompanyDetails().CompanyName);
        }

        /// <summary>
        /// A domain without a dot is rejected, and so is a space in the part before the @.
        /// </summary>
        [Theory]
        [InlineData("lab@cells.example", true)]
        [InlineData("lab@cells", false)]
        [InlineData("lab cells@example.com", false)]
        [InlineData("", false)]
        public void OnlyAWellFormedEmailIsValid(string email, bool isValid)
        {
            Assert.Equal(isValid, HelperMethods.IsValidEmailAddress(email));
        }
    }
}
