/*
 * Keeps the company name and e-mail as JSON in one file, at
 * GlobalData.GALRETIACompanyDetailsFilePath, through one shared instance. FetchCompanyDetails
 * reads and deserializes that file, SaveCompanyDetails serializes and writes it, and
 * ForgetCompanyDetails deletes it. A failed read gives a model holding two empty strings.
 */
using System;
using BrinoRix.Services;
using BrinoRix.Utilities;

namespace BrinoRix.Model
{
    /// <summary>
    /// The company name and e-mail the user gives before a download.
    /// </summary>
    public class CompanyDetailsModel
    {
        public string CompanyName { get; set; }
        public string CompanyEmail { get; set; }

        public CompanyDetailsModel(string companyName, string companyEmail)
        {
            CompanyName = companyName;
            CompanyEmail = companyEmail;
        }
    }

    /// <summary>
    /// Remembers the company details in GlobalData.GALRETIACompanyDetailsFilePath, as JSON.
    /// </summary>
    public class CompanyDetailsConfigModel
    {
        /// <summary>
        /// The private constructor makes this the only instance.
        /// </summary>
        public static CompanyDetailsConfigModel INSTANCE { get; } = new CompanyDetailsConfigModel();

        private CompanyDetailsConfigModel()
        { }

        /// <summary>
        /// The remembered details; empty ones when none are remembered or the file can't be read.
        /// </summary>
        public CompanyDetailsModel FetchCompanyDetails()
        {
            try
            {
                (string content, FileActionState state) = FileUtils.ReadAllText(GlobalData.GALRETIACompanyDetailsFilePath);
                // A failed read or an empty file skips deserializing and falls through to the
                // empty details below, with nothing logged.
                if (state == FileActionState.SUCCESS && !string.IsNullOrEmpty(content))
                {
                    return JsonService.DeserializeObject<CompanyDetailsModel>(content);
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(FetchCompanyDetails), "Error reading company details: " + e.Message, e.StackTrace);
            }
            return new CompanyDetailsModel(string.Empty, string.Empty);
        }

        public bool SaveCompanyDetails(CompanyDetailsModel companyDetails)
        {
            // The result is what SafeFileSave reports; unlike FetchCompanyDetails, this method
            // catches no exceptions.
            return HelperMethods.SafeFileSave(GlobalData.GALRETIACompanyDetailsFilePath, JsonService.SerializeObject(companyDetails));
        }

        public void ForgetCompanyDetails()
        {
            // The file is deleted only when Item1 of the Exists result says it is there.
            if (FileUtils.Exists(GlobalData.GALRETIACompanyDetailsFilePath).Item1)
            {
                FileUtils.Delete(GlobalData.GALRETIACompanyDetailsFilePath);
            }
        }
    }
}
