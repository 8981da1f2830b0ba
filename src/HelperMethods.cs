/*
 * Saves and reloads per-charger global and system operating limits as keyed text files, falling
 * back to per-charger default constants when a file is absent, empty or incomplete. It also
 * converts protocols between three forms: legacy text lines, the JSON ProtocolModel, and the
 * ControlList tree the editor binds to. Loading runs readProtocolFromFile, then
 * ConvertLegacyProtocolToProtocolModel when JSON fails, then GetReadInProtocols and BuildProtocol;
 * saving runs ConvertProtocolToProtocolModel and then saveProtocolToFile.
 * MainWindow.ChargerSelected picks both the limits file names and the defaults, so it must be set
 * before any limits call, and the static Mass and Capacity fields scale ActualCurrent. The rest is
 * unit conversion, input filtering, string validation and enum description lookup.
 */
using BrinoRix.Model;
using BrinoRix.Model.EISModels;
using BrinoRix.Model.ProtocolModels;
using BrinoRix.Services;
using BrinoRix.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BrinoRix;

namespace BrinoRix
{

    /// <summary>
    /// The class is static and non-generic, which C# requires because GetDescription and
    /// AddOrInsert are declared here as extension methods; every member is static, so all state is
    /// shared application-wide through the two public fields and MainWindow.
    /// </summary>
    public static class HelperMethods{
        /// <summary>
        /// Sample mass used by ActualCurrent for the per-gram units Ag, mAg and uAg; it starts at 1
        /// so per-gram values pass through unscaled until a caller sets it, e.g. 0.5 with unit Ag
        /// and Mass 2 gives 1 A.
        /// </summary>
        public static double Mass = 1;

        public static double Capacity = 1;

        #region Save/Read global/system limits

        /// <summary>
        /// Writes the global limits of the user selected charger to its text file
        /// </summary>
        public static void WriteGlobalLimits(LimitData globalLimits) {
            // Global limits go to a text file named after the selected charger, one header block
            // and then six "key value" lines that ReadGlobalLimits parses back; every failure is
            // logged and swallowed, so callers get no result to check.
            try
            {
                // A null argument returns before the file is opened, so an existing file keeps its
                // previous contents rather than being truncated.
                if (globalLimits == null)
                {
                    //Fail safe condition 
                    return;
                }

                // The file name is the charger enum member name followed by "GlobalLimits.txt",
                // e.g. TenAmp gives TenAmpGlobalLimits.txt in the fixed data folder;
                // ReadGlobalLimits builds the identical path, so both strings must change
                // together.
                string filePath = "C:\\Valtelin\\GALRETIA System\\" + MainWindow.ChargerSelected.ToString() + "GlobalLimits.txt";

                // Passing false for append makes StreamWriter create or truncate the file, so each
                // save replaces the whole file rather than adding to it.
                using (StreamWriter outputFile = new StreamWriter(filePath, false))
                {
                    // The three header lines carry none of the six keys, so the reader's key
                    // matching skips them.
                    outputFile.WriteLine(GlobalData.SaveFileHeaderTitle);
                    outputFile.WriteLine(GlobalData.SaveFileHeaderVersion);
                    outputFile.WriteLine(GlobalData.SaveFileHeaderDateSaveLabel + DateTime.Now.ToString());
                    // The section label is written for readers of the file only; ReadGlobalLimits
                    // never looks for it and matches the keys alone.
                    outputFile.WriteLine("[GlobalConditions:]");
                    // Each value line is the key, one space, then the value from double.ToString;
                    // the reader splits on single spaces and parses the second token, so keys must
                    // stay free of spaces, and both sides use the current culture's number format.
                    outputFile.WriteLine(string.Format("GCMinOperationTemp {0}", globalLimits.TempOperationLowerValue.ToString()));
                    outputFile.WriteLine(string.Format("GCMaxOperationTemp {0}", globalLimits.TempOperationUpperValue.ToString()));
                    outputFile.WriteLine(string.Format("GCMinOperationVoltage {0}", globalLimits.VoltageOperationLowerValue.ToString()));
                    outputFile.WriteLine(string.Format("GCMaxOperationVoltage {0}", globalLimits.VoltageOperationUpperValue.ToString()));
                    outputFile.WriteLine(string.Format("GCMinOperationCurrent {0}", globalLimits.CurrentOperationLowerValue.ToString()));
                    outputFile.WriteLine(string.Format("GCMaxOperationCurrent {0}", globalLimits.CurrentOperationUpperValue.ToString()));
                }
            }
            catch (Exception e)
            {
                // A missing folder, a locked file or a null selected charger ends here; the error
                // is logged with its stack trace and the file may be left partly written.
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Error occured while writing global limits to file", e.StackTrace);
            }
        }

        /// <summary>
        /// Gets the configuration base path.
        /// </summary>
        /// <returns>
        /// returns the configuration base path
        /// </returns>
        public static string GetConfigurationBasePath() {
            // The file name is appended to the user configuration root with a backslash; no user
            // name segment is inserted, unlike the per-user paths used by SaveConfigurationBase
            // and the configuration readers below.
            return GlobalData.UserConfigurationPath + "\\ConfigurationBase.txt";
        }

        /// <summary>
        /// Writes the system limits of the user selected charger to its text file
        /// </summary>
        public static void WriteSystemLimits(LimitData sysLimits) {
            // Mirrors WriteGlobalLimits for the system limits, using the "Sys" key names that
            // setSystemLimitsFromFile matches and a file ending in "SystemLimits.txt".
            try
            {
                // A null argument returns without touching the existing system limits file.
                if (sysLimits == null)
                {
                    //Failure safe condition
                    return;
                }

                // Same charger-named folder and truncating writer as the global file;
                // ReadSystemLimits and setSystemLimitsFromFile build this exact path, so keep the
                // three strings in step.
                using (StreamWriter outputFile = new StreamWriter("C:\\Valtelin\\GALRETIA System\\" + MainWindow.ChargerSelected.ToString() + "SystemLimits.txt", false))
                {
                    outputFile.WriteLine(GlobalData.SaveFileHeaderTitle);
                    outputFile.WriteLine(GlobalData.SaveFileHeaderVersion);
                    outputFile.WriteLine(GlobalData.SaveFileHeaderDateSaveLabel + DateTime.Now.ToString());
                    // The section label is not read back; only the six Sys keys below are matched.
                    outputFile.WriteLine("[SystemConditions:]");
                    // Key order does not matter to the reader, which tests each line for every
                    // key; the keys only need to stay distinct, none being a substring of another.
                    outputFile.WriteLine(string.Format("SysMinTemp {0}", sysLimits.TempOperationLowerValue.ToString()));
                    outputFile.WriteLine(string.Format("SysMaxTemp {0}", sysLimits.TempOperationUpperValue.ToString()));
                    outputFile.WriteLine(string.Format("SysMinVoltage {0}", sysLimits.VoltageOperationLowerValue.ToString()));
                    outputFile.WriteLine(string.Format("SysMaxVoltage {0}", sysLimits.VoltageOperationUpperValue.ToString()));
                    outputFile.WriteLine(string.Format("SysMinCurrent {0}", sysLimits.CurrentOperationLowerValue.ToString()));
                    outputFile.WriteLine(string.Format("SysMaxCurrent {0}", sysLimits.CurrentOperationUpperValue.ToString()));
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so RestoreDefaultLimits continues on to the
                // global limits even when this write fails.
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Error occured while writing system limits to file", e.StackTrace);
            }
        }

        /// <summary>
        /// greate a configuration base file if one does not exist
        /// if it does the configuration will be replaced with the new one
        /// CONFIGURATION BASE 
        /// LIST
        /// <para> 1 - ID </para>
        /// <para> 2 - USERNAME </para>
        /// <para> 3 - SAVENAME </para>
        /// <para> 4 - DESCRIPTION </para>
        /// <para> 5 - DATESAVED </para> 
        /// <para> 6 - ISDEFAULT </para> 
        /// </summary>
        /// <remarks>This functionality has been migrated to ConfigurationBaseService</remarks>
        [Obsolete("SaveConfigurationBase is deprecated, please use ConfigurationBaseService.INSTANCE.SaveConfig instead.")]
        internal static void SaveConfigurationBase(ObservableCollection<ConfigurationModel> configListOfUser, string userName) {
            // Serializes each configuration as one comma-separated line after a section header;
            // DefaultConfiguration, OldConfigurationBases and MigratedConfigurationBases split
            // these lines on ',' and read fields by position, so no field value may contain a
            // comma.
            try
            {
                // All text is built in memory first and written in a single call, so an exception
                // while formatting leaves the existing file untouched.
                StringBuilder builder = new StringBuilder();

                //Fill out Config Text
                builder.AppendLine("[Configuration Base:]");
                
                // A null collection makes the foreach throw, which the catch below logs; an empty
                // collection writes a file holding only the header line.
                foreach (ConfigurationModel configVar in configListOfUser) {
                    // Six fields in the order ID, user name, save name, description, date, default
                    // flag; MigratedConfigurationBases reads the sixth field, while the other
                    // readers need only the first five, and the date is written and parsed with
                    // the current culture.
                    builder.AppendLine(configVar.ID + "," + configVar.UserName + "," + configVar.SaveName + "," + configVar.Description + "," + configVar.Date.ToString() + "," + configVar.IsDefault.ToString());
                }


                //Save Config Text
                FileUtils.WriteAllText(GlobalData.UserConfigurationPath+userName + "\\ConfigurationBase.txt", builder.ToString());
            }
            catch (Exception e)
            {
                // Any exception, including a failed write, is logged and swallowed; the caller
                // cannot tell whether the file was saved.
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occured when writing configuration base file.", e.StackTrace);
            }


        }

        /// <summary>
        /// Reads the global limits of the user selected charger from its text file.<br/>
        /// If the required text file is not present, then creates a new one with default values.<br/>
        /// Called only during user login or when restore default limits is pressed.
        /// </summary>
        public static LimitData ReadGlobalLimits() {
            // Every exit returns this same object, filled either with file values or with the
            // charger defaults, so callers never receive null.
            LimitData globalLimits = new LimitData(LimitType.Global);
            try
            {
                // Must match the path built in WriteGlobalLimits, because a failed read here
                // rewrites that file with defaults.
                string filePath = "C:\\Valtelin\\GALRETIA System\\" + MainWindow.ChargerSelected.ToString() + "GlobalLimits.txt";

                (string fileContent, FileActionState fileState) = FileUtils.ReadAllText(filePath);
                // Any read state other than SUCCESS, such as a missing file, loads the defaults
                // and writes them back so the next read finds a complete file; this is the only
                // branch that recreates the file.
                if (fileState != FileActionState.SUCCESS)
                {
                    //Instead of making any assumptions about the data, set it default and write it  to the file
                    setDefaultGlobalLimits(globalLimits);
                    // WriteGlobalLimits swallows its own errors, so the defaults are returned even
                    // when the file cannot be created.
                    WriteGlobalLimits(globalLimits);
                    return globalLimits;
                }

                // An empty file gets defaults in memory only; the file itself is not rewritten, so
                // the same log entry repeats on every later read.
                if (string.IsNullOrEmpty(fileContent))
                {
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Unrecognizable file format. Overriding global limits to default values.", string.Empty);
                    setDefaultGlobalLimits(globalLimits);
                    return globalLimits;
                }

                // Splitting only on line feed leaves the carriage return from StreamWriter's line
                // ending on each value token; double.Parse's default number style accepts trailing
                // white space, so "5\r" still parses as 5.
                string[] lines = fileContent.Split((char)Chars.LINE_FEED);

                // Values are gathered in a separate LimitsDummy and copied into globalLimits only
                // after IsDataValid passes, so a partly read file never leaves globalLimits
                // holding a mix of file and constructor values.
                LimitsDummy limitsDummy = new LimitsDummy();

                for (int i = 0; i < lines.Length; i++) {
                    // For "GCMaxOperationVoltage 4.2" the split gives ["GCMaxOperationVoltage",
                    // "4.2"] and words[1] is the value; a doubled space makes words[1] empty,
                    // double.Parse throws, and the catch below falls back to defaults.
                    string[] words = lines[i].Split((char)Chars.SPACE);
                    // Matching uses Contains, so a key anywhere in the line counts; the six keys
                    // are distinct and none contains another, which keeps the else-if order from
                    // mattering.
                    if (lines[i].Contains("GCMinOperationTemp")) {
                        limitsDummy.TempOperationLowerValue = double.Parse(words[1]);
                    } else if (lines[i].Contains("GCMinOperationVoltage")) {
                        limitsDummy.VoltageOperationLowerValue = double.Parse(words[1]);
                    } else if (lines[i].Contains("GCMinOperationCurrent")) {
                        limitsDummy.CurrentOperationLowerValue = double.Parse(words[1]);
                    } else if (lines[i].Contains("GCMaxOperationTemp")) {
                        limitsDummy.TempOperationUpperValue = double.Parse(words[1]);
                    } else if (lines[i].Contains("GCMaxOperationVoltage")) {
                        limitsDummy.VoltageOperationUpperValue = double.Parse(words[1]);
                    } else if (lines[i].Contains("GCMaxOperationCurrent")) {
                        limitsDummy.CurrentOperationUpperValue = double.Parse(words[1]);
                    }
                }
                //If there is any missing data, then all data corresponding to that particular charger is not valid
                if (!limitsDummy.IsDataValid()) {
                    // Any missing key discards every value read from the file and uses the
                    // defaults; the file is left as it is.
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Global limits file does not contain all the values. Overriding global limits to default values.", string.Empty);
                    setDefaultGlobalLimits(globalLimits);
                    return globalLimits;
                }

                // Only here do file values reach the returned object.
                limitsDummy.CopyTo(globalLimits);
            }
            catch (Exception e)
            {
                //In case of any exceptions, just overwrite global limits with default values
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occured while reading global limits. Error message: " + e.Message, e.StackTrace);
                // Parse failures and other exceptions yield the defaults; unlike the failed-read
                // branch, nothing is written back to the file.
                setDefaultGlobalLimits(globalLimits);
            }

            // Reached after either the successful copy or the catch, so the object returned is
            // always fully populated.
            return globalLimits;
        }


        /// <summary>
        /// Sets default global limits depending on the user selected charger.<br/>
        /// Default 1 A, 10 A, 20 A, or default NBCT 2 A
        /// </summary>
        public static void setDefaultGlobalLimits(LimitData globalLimits) {

            // Chooses the default set by the selected charger; a value outside the four cases
            // leaves globalLimits exactly as it was passed in.
            switch (MainWindow.ChargerSelected)
            {
                case Charger.OneAmp:
                    setOneAmpDefaultGlobalLimits(globalLimits);
                    break;
                case Charger.TenAmp:
                    setTenAmpDefaultGlobalLimits(globalLimits);
                    break;
                case Charger.TwentyAmp:
                    setTwentyAmpDefaultGlobalLimits(globalLimits);
                    break;
                case Charger.TwoAmp:
                    setTwoAmpDefaultGlobalLimits(globalLimits);
                    break;
            }

        }


        /// <summary>
        /// Checks to see if any of the limit values are found to be legacy values
        /// </summary>
        /// <param name="limits">Parameters to be examined for legacy values</param>
        /// <returns></returns>
        public static bool LimitsContainLegacyValues(LimitData limits) {
            // Protocols used in the past 4.6 or 4.8 as the upper voltage limit
            if (limits.VoltageOperationUpperValue == 4.6 || limits.VoltageOperationUpperValue == 4.8)
                return true;

            // The voltage test above applies to every charger and runs first; the current tests
            // below differ per charger, and OneAmp has none, so for OneAmp only the two voltage
            // values count. All comparisons are exact double equality, so "20" read from text
            // matches but 19.999 does not.
            switch (MainWindow.ChargerSelected) {
                // For TwentyAmp an upper current of exactly 20 or a lower current of exactly 0.01
                // is reported, e.g. limits 0.01 to 15 return true through the lower-bound test.
                case Charger.TwentyAmp:
                    if (limits.CurrentOperationUpperValue == 20)
                        return true;
                    if (limits.CurrentOperationLowerValue == 0.01)
                        return true;
                    break;
                // For TenAmp only an upper current of exactly 10 is reported.
                case Charger.TenAmp:
                    if (limits.CurrentOperationUpperValue == 10)
                        return true;
                    break;
                // For TwoAmp only an upper current of exactly 2 is reported.
                case Charger.TwoAmp:
                    if (limits.CurrentOperationUpperValue == 2)
                        return true;
                    break;
            }

            // Reached when no listed value matched, including every OneAmp case with a voltage
            // other than 4.6 or 4.8.
            return false;
        }


        /// <summary>
        /// Replaces legacy current limits of the user selected charger
        /// </summary>
        /// <param name="limits">Limits to be examined</param>
        public static void ReplaceLegacyLimitValues(LimitData limits) {

            // Rewrites only the current values that LimitsContainLegacyValues tests for; voltage
            // values are left as they are, and MainWindow.GLimits must already be loaded because
            // the replacements are taken from it.
            switch (MainWindow.ChargerSelected) {
                case Charger.TwentyAmp:
                    // The replacement upper bound is the smaller of the active global upper
                    // current and the charger constant, e.g. global 15 and constant 18 give 15, so
                    // the step never exceeds the global limit.
                    if (limits.CurrentOperationUpperValue == 20)
                        limits.CurrentOperationUpperValue = Math.Min(MainWindow.GLimits.CurrentOperationUpperValue, GlobalData.GlobalLimitsOperationCurrentMax20);
                    // The lower bound uses Math.Max instead, so the replacement is never below
                    // either the global lower current or the charger constant.
                    if (limits.CurrentOperationLowerValue == 0.01)
                        limits.CurrentOperationLowerValue = Math.Max(MainWindow.GLimits.CurrentOperationLowerValue, GlobalData.GlobalLimitsOperationCurrentMin20);
                    break;
                // TenAmp and TwoAmp replace only the upper current, matching their single test in
                // LimitsContainLegacyValues.
                case Charger.TenAmp:
                    if (limits.CurrentOperationUpperValue == 10)
                        limits.CurrentOperationUpperValue = Math.Min(MainWindow.GLimits.CurrentOperationUpperValue, GlobalData.GlobalLimitsOperationCurrentMax10);
                    break;
                case Charger.TwoAmp:
                    // Same clamp as the other chargers, against the TwoAmp maximum constant.
                    if (limits.CurrentOperationUpperValue == 2)
                        limits.CurrentOperationUpperValue = Math.Min(MainWindow.GLimits.CurrentOperationUpperValue, GlobalData.GlobalLimitsOperationCurrentMax2);
                    break;
            }


        }


        /// <summary>
        /// Restores default limits of system and global limits to limitsData. Overrides limit text files to store default limits for the
        /// user selected charger too.
        /// </summary>
        /// <param name="sysLimits"></param>
        /// <param name="gLimits"></param>
        public static void RestoreDefaultLimits(LimitData sysLimits, LimitData gLimits) {
            // Order matters: each limit set is filled with defaults, written to its file, and only
            // then published to MainWindow, so MainWindow never holds defaults that the files do
            // not. The two write methods swallow their own errors, so this catch sees only
            // failures from the defaults, Copy or the UI refresh.
            try
            {
                // The passed objects are modified in place, so the caller's own references also
                // end up holding the defaults.
                setDefaultSystemLimits(sysLimits);
                WriteSystemLimits(sysLimits);
                // MainWindow receives the result of Copy tagged as a System limit rather than the
                // caller's object.
                MainWindow.SysLimits = sysLimits.Copy(LimitType.System);

                // The global limits are restored after the system limits, so a failure in the
                // system half stops the global half from running.
                setDefaultGlobalLimits(gLimits);
                WriteGlobalLimits(gLimits);
                MainWindow.GLimits = gLimits.Copy(LimitType.Global);
                // The refresh runs only after GLimits has been replaced, so the window reads the
                // new defaults.
                MainWindow.INSTANCE.RefreshGlobalLimits();
            }
            catch (Exception e)
            {
                // Logged and also shown to the user, unlike the silent failures inside the write
                // methods.
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Error occured while writing default system/global limits to file", e.StackTrace);
                DialogUtils.showModernErrorDialog("Error occured while writing default system/global limits to file. Contact VALTELIN for further assistance.");
            }
        }
        /// <summary>
        /// Global defaults set only the operation upper and lower values; unlike the system
        /// defaults, the absolute Maximum and Minimum fields are not touched.
        /// </summary>
        private static void setTwoAmpDefaultGlobalLimits(LimitData globalLimits) {

            globalLimits.VoltageOperationUpperValue = GlobalData.GlobalLimitsOperationVoltageMax2;
            globalLimits.VoltageOperationLowerValue = GlobalData.GlobalLimitsOperationVoltageMin2;

            globalLimits.CurrentOperationUpperValue = GlobalData.GlobalLimitsOperationCurrentMax2;
            globalLimits.CurrentOperationLowerValue = GlobalData.GlobalLimitsOperationCurrentMin2;

            globalLimits.TempOperationUpperValue = GlobalData.GlobalLimitsOperationTempMax2;
            globalLimits.TempOperationLowerValue = GlobalData.GlobalLimitsOperationTempMin2;
        }

        /// <summary>
        /// Same six assignments as the other charger variants, using the constants with suffix 20.
        /// </summary>
        private static void setTwentyAmpDefaultGlobalLimits(LimitData globalLimits) {
            globalLimits.VoltageOperationUpperValue = GlobalData.GlobalLimitsOperationVoltageMax20;
            globalLimits.VoltageOperationLowerValue = GlobalData.GlobalLimitsOperationVoltageMin20;

            globalLimits.CurrentOperationUpperValue = GlobalData.GlobalLimitsOperationCurrentMax20;
            globalLimits.CurrentOperationLowerValue = GlobalData.GlobalLimitsOperationCurrentMin20;

            globalLimits.TempOperationUpperValue = GlobalData.GlobalLimitsOperationTempMax20;
            globalLimits.TempOperationLowerValue = GlobalData.GlobalLimitsOperationTempMin20;
        }

        /// <summary>
        /// Same six assignments, using the constants with suffix 10.
        /// </summary>
        private static void setTenAmpDefaultGlobalLimits(LimitData globalLimits) {
            globalLimits.VoltageOperationUpperValue = GlobalData.GlobalLimitsOperationVoltageMax10;
            globalLimits.VoltageOperationLowerValue = GlobalData.GlobalLimitsOperationVoltageMin10;

            globalLimits.CurrentOperationUpperValue = GlobalData.GlobalLimitsOperationCurrentMax10;
            globalLimits.CurrentOperationLowerValue = GlobalData.GlobalLimitsOperationCurrentMin10;

            globalLimits.TempOperationUpperValue = GlobalData.GlobalLimitsOperationTempMax10;
            globalLimits.TempOperationLowerValue = GlobalData.GlobalLimitsOperationTempMin10;
        }

        /// <summary>
        /// Same six assignments, using the constants with suffix 1.
        /// </summary>
        private static void setOneAmpDefaultGlobalLimits(LimitData globalLimits) {

            globalLimits.VoltageOperationUpperValue = GlobalData.GlobalLimitsOperationVoltageMax1;
            globalLimits.VoltageOperationLowerValue = GlobalData.GlobalLimitsOperationVoltageMin1;

            globalLimits.CurrentOperationUpperValue = GlobalData.GlobalLimitsOperationCurrentMax1;
            globalLimits.CurrentOperationLowerValue = GlobalData.GlobalLimitsOperationCurrentMin1;

            globalLimits.TempOperationUpperValue = GlobalData.GlobalLimitsOperationTempMax1;
            globalLimits.TempOperationLowerValue = GlobalData.GlobalLimitsOperationTempMin1;
        }


        /// <summary>
        /// Returns system limits of the user selected charger. If the limits do not exist,
        /// default system limits are returned back.
        /// Called only during init or restore limits
        /// </summary>
        public static LimitData ReadSystemLimits() {
            // Defaults are applied before the file is looked at, so every exit, including a
            // missing or unreadable file, returns a complete set.
            LimitData sysLimits = new LimitData(LimitType.System);
            setDefaultSystemLimits(sysLimits);

            // Unlike ReadGlobalLimits, a missing system file is not recreated; the defaults are
            // simply returned.
            if (FileUtils.Exists("C:\\Valtelin\\GALRETIA System\\" + MainWindow.ChargerSelected.ToString() + "SystemLimits.txt").Item1) {
                setSystemLimitsFromFile(sysLimits); //sys limits read here were initialized to default values. they get overridden, if the user values are legit
            }
            // Holds file values only if setSystemLimitsFromFile found all six keys; otherwise the
            // defaults set above remain.
            return sysLimits;
        }

        /// <summary>
        /// Overwrites sysLimits only when all six keys parse; any other outcome leaves or restores
        /// the defaults, so the caller must have applied defaults before calling.
        /// </summary>
        private static void setSystemLimitsFromFile(LimitData sysLimits) {
            try
            {
                // Only the content element of the result is used; existence was checked by
                // ReadSystemLimits just before.
                string fileContent = FileUtils.ReadAllText("C:\\Valtelin\\GALRETIA System\\" + MainWindow.ChargerSelected.ToString() + "SystemLimits.txt").Item1;
                if (string.IsNullOrEmpty(fileContent))
                {
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Unrecognizable file format. Overriding system limits to default values.", string.Empty);
                    return;
                }

                // Same line-feed split as the global reader; the carriage return left on each
                // value is trailing white space, which double.Parse accepts.
                string[] lines = fileContent.Split((char)Chars.LINE_FEED);

                // Collecting into LimitsDummy first keeps partial file data out of sysLimits until
                // IsDataValid passes.
                LimitsDummy limitsDummy = new LimitsDummy();

                for (int i = 0; i < lines.Length; i++)
                {
                    // words[1] is the token after the first space, e.g. "SysMaxCurrent 10" gives
                    // "10"; an extra space makes it empty and the parse throws into the catch.
                    string[] words = lines[i].Split((char)Chars.SPACE);

                    // Each line is tested for all six Sys keys with Contains, so the order of the
                    // lines in the file does not matter.
                    if (lines[i].Contains("SysMinTemp"))
                        limitsDummy.TempOperationLowerValue = double.Parse(words[1]);
                    else if (lines[i].Contains("SysMinVoltage"))
                        limitsDummy.VoltageOperationLowerValue = double.Parse(words[1]);
                    else if (lines[i].Contains("SysMinCurrent"))
                        limitsDummy.CurrentOperationLowerValue = double.Parse(words[1]);
                    else if (lines[i].Contains("SysMaxTemp"))
                        limitsDummy.TempOperationUpperValue = double.Parse(words[1]);
                    else if (lines[i].Contains("SysMaxVoltage"))
                        limitsDummy.VoltageOperationUpperValue = double.Parse(words[1]);
                    else if (lines[i].Contains("SysMaxCurrent"))
                        limitsDummy.CurrentOperationUpperValue = double.Parse(words[1]);

                }
                //If there is any missing data, then all data corresponding to that particular charger is not valid
                if (!limitsDummy.IsDataValid())
                {
                    // Incomplete data returns without copying, leaving the defaults from
                    // ReadSystemLimits in place; the file is not rewritten.
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "System limits file does not contain all the values. Overriding system limits to default values.", string.Empty);
                    return;
                }

                // The only point where file values reach sysLimits.
                limitsDummy.CopyTo(sysLimits);

            }
            catch (Exception ex)
            {
                //In case of any exceptions, just overwrite system limits with default values
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occured while reading system limits. Error message: " + ex.Message, ex.StackTrace);
                // Parse failures reset to defaults; because CopyTo runs only after a successful
                // parse, this restates the values the caller already applied.
                setDefaultSystemLimits(sysLimits);
            }
        }

        /// <summary>
        /// Sets default system limits depending on user selected charger. 
        /// Default 1 A, 10 A, 20 A
        /// </summary>
        public static void setDefaultSystemLimits(LimitData limitData) {

            // A charger outside the four cases leaves limitData as passed in, which
            // ReadSystemLimits then returns unchanged.
            switch (MainWindow.ChargerSelected)
            {
                case Charger.OneAmp:
                    setOneAmpDefaultSystemLimits(limitData);
                    break;
                case Charger.TenAmp:
                    setTenAmpDefaultSystemLimits(limitData);
                    break;
                case Charger.TwentyAmp:
                    setTwentyAmpDefaultSystemLimits(limitData);
                    break;
                case Charger.TwoAmp:
                    setTwoAmpDefaultSystemLimits(limitData);
                    break;
            }
        }

        /// <summary>
        /// System defaults set both the absolute Maximum and Minimum and the operation Upper and
        /// Lower values from the same constants, so each operation range starts out spanning the
        /// full allowed range.
        /// </summary>
        private static void setTwoAmpDefaultSystemLimits(LimitData limitData) {
            limitData.VoltageOperationMaximum = GlobalData.SysLimitsVoltageMax2;
            limitData.VoltageOperationMinimum = GlobalData.SysLimitsVoltageMin2;
            limitData.VoltageOperationUpperValue = GlobalData.SysLimitsVoltageMax2;
            limitData.VoltageOperationLowerValue = GlobalData.SysLimitsVoltageMin2;

            limitData.CurrentOperationMaximum = GlobalData.SysLimitsCurrentMax2;
            limitData.CurrentOperationMinimum = GlobalData.SysLimitsCurrentMin2;
            limitData.CurrentOperationUpperValue = GlobalData.SysLimitsCurrentMax2;
            limitData.CurrentOperationLowerValue = GlobalData.SysLimitsCurrentMin2;

            limitData.TempOperationMaximum = GlobalData.SysLimitsTempMax2;
            limitData.TempOperationMinimum = GlobalData.SysLimitsTempMin2;
            limitData.TempOperationUpperValue = GlobalData.SysLimitsTempMax2;
            limitData.TempOperationLowerValue = GlobalData.SysLimitsTempMin2;
        }


        /// <summary>
        /// Same twelve assignments as the other charger variants, using the constants with suffix
        /// 20.
        /// </summary>
        private static void setTwentyAmpDefaultSystemLimits(LimitData limitData) {
            limitData.VoltageOperationMaximum = GlobalData.SysLimitsVoltageMax20;
            limitData.VoltageOperationMinimum = GlobalData.SysLimitsVoltageMin20;
            limitData.VoltageOperationUpperValue = GlobalData.SysLimitsVoltageMax20;
            limitData.VoltageOperationLowerValue = GlobalData.SysLimitsVoltageMin20;

            limitData.CurrentOperationMaximum = GlobalData.SysLimitsCurrentMax20;
            limitData.CurrentOperationMinimum = GlobalData.SysLimitsCurrentMin20;
            limitData.CurrentOperationUpperValue = GlobalData.SysLimitsCurrentMax20;
            limitData.CurrentOperationLowerValue = GlobalData.SysLimitsCurrentMin20;

            limitData.TempOperationMaximum = GlobalData.SysLimitsTempMax20;
            limitData.TempOperationMinimum = GlobalData.SysLimitsTempMin20;
            limitData.TempOperationUpperValue = GlobalData.SysLimitsTempMax20;
            limitData.TempOperationLowerValue = GlobalData.SysLimitsTempMin20;
        }

        /// <summary>
        /// Same twelve assignments, using the constants with suffix 10.
        /// </summary>
        private static void setTenAmpDefaultSystemLimits(LimitData limitData) {
            limitData.VoltageOperationMaximum = GlobalData.SysLimitsVoltageMax10;
            limitData.VoltageOperationMinimum = GlobalData.SysLimitsVoltageMin10;
            limitData.VoltageOperationUpperValue = GlobalData.SysLimitsVoltageMax10;
            limitData.VoltageOperationLowerValue = GlobalData.SysLimitsVoltageMin10;

            limitData.CurrentOperationMaximum = GlobalData.SysLimitsCurrentMax10;
            limitData.CurrentOperationMinimum = GlobalData.SysLimitsCurrentMin10;
            limitData.CurrentOperationUpperValue = GlobalData.SysLimitsCurrentMax10;
            limitData.CurrentOperationLowerValue = GlobalData.SysLimitsCurrentMin10;

            limitData.TempOperationMaximum = GlobalData.SysLimitsTempMax10;
            limitData.TempOperationMinimum = GlobalData.SysLimitsTempMin10;
            limitData.TempOperationUpperValue = GlobalData.SysLimitsTempMax10;
            limitData.TempOperationLowerValue = GlobalData.SysLimitsTempMin10;
        }

        /// <summary>
        /// Same twelve assignments, using the constants with suffix 1.
        /// </summary>
        private static void setOneAmpDefaultSystemLimits(LimitData limitData) {
            limitData.VoltageOperationMaximum = GlobalData.SysLimitsVoltageMax1;
            limitData.VoltageOperationMinimum = GlobalData.SysLimitsVoltageMin1;
            limitData.VoltageOperationUpperValue = GlobalData.SysLimitsVoltageMax1;
            limitData.VoltageOperationLowerValue = GlobalData.SysLimitsVoltageMin1;

            limitData.CurrentOperationMaximum = GlobalData.SysLimitsCurrentMax1;
            limitData.CurrentOperationMinimum = GlobalData.SysLimitsCurrentMin1;
            limitData.CurrentOperationUpperValue = GlobalData.SysLimitsCurrentMax1;
            limitData.CurrentOperationLowerValue = GlobalData.SysLimitsCurrentMin1;

            limitData.TempOperationMaximum = GlobalData.SysLimitsTempMax1;
            limitData.TempOperationMinimum = GlobalData.SysLimitsTempMin1;
            limitData.TempOperationUpperValue = GlobalData.SysLimitsTempMax1;
            limitData.TempOperationLowerValue = GlobalData.SysLimitsTempMin1;
        }
        #endregion

        #region Reading 20A protocol
        /// <summary>
        /// Handles the line at lines[i] inside one legacy 20 A step block and always leaves i at
        /// least one line further on. Storage time, current and voltage lines fill the step
        /// directly; a trip section is read to its end marker into EndConditions and a save section
        /// into SaveConditions. parseOld20AmpText calls this in a loop with ParseLegacy20ALimits
        /// until the block's end marker.
        /// </summary>
        public static void ParseLegacy20AConditions(string[] lines, ref int i, ref ProtocolStepModel tempParent, ref List<ConditionDetailsModel> SaveConditions, ref List<ConditionDetailsModel> EndConditions) {
            //Read in End Step Conditions
            if (lines[i].Contains("[Storage_time")) {
                // Only spaces are trimmed before splitting, so a trailing carriage return stays
                // attached to the last token; the value is the second token and the unit the
                // third.
                string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                string value = words[1];
                string unit = "";
                // Each unit token has its last two characters removed before comparison, e.g.
                // "seconds]\r" becomes "seconds"; a token of "hour" maps to "hours", a later match
                // overwrites an earlier one, and the unit stays "" if nothing matches. A token
                // shorter than two characters makes Substring throw.
                foreach (var temp in GlobalData.RightSideConditionUnits) {
                    if (temp.Equals(words[2].Substring(0, words[2].Length - 2))) {
                        unit = temp;
                    } else if (words[2].Substring(0, words[2].Length - 2) == "hour") {
                        unit = "hours";
                    }
                }
                // A storage time line becomes an end condition of the form step time greater than
                // the value.
                EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "step time", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
            } else if (lines[i].Contains("Maximum_current") || lines[i].Contains("Charge_current") ||
                 lines[i].Contains("Discharge_current") || lines[i].Contains("Maximum_abs._current")) {
                // The four current phrases all set the step's current and unit, so when a block
                // holds several of them the last one read wins.
                string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                string value = words[1];
                string unit = "";
                foreach (var temp in GlobalData.RightSideConditionUnits) {
                    if (temp.Equals(words[2].Substring(0, words[2].Length - 2))) {
                        unit = temp;
                    } else if (words[2].Substring(0, words[2].Length - 2) == "hour") {
                        unit = "hours";
                    }
                }
                // tempParent is the step created by parseOld20AmpText; passing it by ref lets
                // these assignments land on the step that is then added to the list.
                tempParent.Current = value;
                tempParent.CurrentUnitSelected = unit;
            } else if (lines[i].Contains("Charge_voltage") || lines[i].Contains("Discharge_voltage")) {
                // Voltage lines store only the value token; no unit is read for them.
                string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                string value = words[1];
                tempParent.Voltage = value;
            } else if (lines[i].Contains("[Trip conditions]")) {
                // Reads from the header line up to the end marker, testing each line for the
                // phrases below; if the end marker never appears, i runs past the last line and
                // lines[i] throws IndexOutOfRangeException.
                while (!lines[i].Contains("[End trip conditions]")) {

                    // The value and unit sit at fixed token positions for each phrase: for this
                    // one the value is the ninth token and the unit the tenth, so any change to
                    // the wording of these lines moves the indexes.
                    if (lines[i].Contains("End step if voltage")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[8];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[9].Substring(0, words[9].Length - 2))) {
                                unit = temp;
                            } else if (words[9].Substring(0, words[9].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        // Every voltage trip becomes "voltage < value"; the comparison direction
                        // is fixed here and not read from the line.
                        EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "voltage", ConditionOperator = "<", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("End step if total step time")) {
                        // The "total step time" phrase puts the value two tokens later than the
                        // plain "step time" phrase below, because of its longer wording.
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[10];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[11].Substring(0, words[11].Length - 2))) {
                                unit = temp;
                            } else if (words[11].Substring(0, words[11].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        // Both step-time phrases produce the same "step time >" end condition;
                        // they differ only in where their tokens sit.
                        EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "step time", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("End step if hold time")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[9];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[10].Substring(0, words[10].Length - 2))) {
                                unit = temp;
                            } else if (words[10].Substring(0, words[10].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "hold time", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("End step if absolute current")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[9];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[10].Substring(0, words[10].Length - 2))) {
                                unit = temp;
                            } else if (words[10].Substring(0, words[10].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        // An absolute current trip becomes "abs(I) < value", the only end
                        // condition other than voltage that uses "<".
                        EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "abs(I)", ConditionOperator = "<", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("End step if step capacity")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[9];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[10].Substring(0, words[10].Length - 2))) {
                                unit = temp;
                            } else if (words[10].Substring(0, words[10].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        // Step capacity trips use the label "Step Capacity", the same spelling
                        // BuildLegacyProtocolStepList gives to capacity conditions.
                        EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "Step Capacity", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("End step if step time")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[9];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[10].Substring(0, words[10].Length - 2))) {
                                unit = temp;
                            } else if (words[10].Substring(0, words[10].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        // The plain "step time" phrase is tested last; it cannot catch "total step
                        // time" lines, since that text does not contain "End step if step time".
                        EndConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "step time", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    }
                    // Advancing inside the loop leaves i on the end-marker line once the loop
                    // exits.
                    i++;
                }
            }
            //Read in Save Conditions
            if (lines[i].Contains("[Save conditions]")) {
                // This check is separate from the else-if chain above, so one call can read a trip
                // section and then a save section only if lines[i] is already on the save header.
                while (!lines[i].Contains("[End save conditions]")) {
                    // The matched text uses the increment sign ∆ while the stored labels use the
                    // Greek capital delta Δ; both forms must keep their exact characters, or the
                    // match or the downstream labels stop working.
                    if (lines[i].Contains("Save data if ∆T")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[8];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[9].Substring(0, words[9].Length - 2))) {
                                unit = temp;
                            } else if (words[9].Substring(0, words[9].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        // A time save condition is stored with the label "Δt" and operator ">",
                        // e.g. a ninth-token value of 60 with unit "seconds" means save when more
                        // than 60 seconds have passed.
                        SaveConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "Δt", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("Save data if ∆V")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[8];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[9].Substring(0, words[9].Length - 2))) {
                                unit = temp;
                            } else if (words[9].Substring(0, words[9].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        SaveConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "ΔV", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    } else if (lines[i].Contains("Save data if ∆I")) {
                        string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        string value = words[8];
                        string unit = "";
                        foreach (var temp in GlobalData.RightSideConditionUnits) {
                            if (temp.Equals(words[9].Substring(0, words[9].Length - 2))) {
                                unit = temp;
                            } else if (words[9].Substring(0, words[9].Length - 2) == "hour") {
                                unit = "hours";
                            }
                        }
                        SaveConditions.Add(new ConditionDetailsModel() { LeftSideCondition = "ΔI", ConditionOperator = ">", RightSideCondition = value, RightSideUnits = unit });
                    }
                    // Leaves i on the "[End save conditions]" line when the loop ends.
                    i++;
                }
            }
            // This final step moves past whatever line was handled, so the header line that
            // started the block is consumed on the first call.
            i++;
        }

        /// <summary>
        /// Reads an operating-limits section into tempParent.SLimits, which must already exist; i
        /// is left on the end-marker line, and the next ParseLegacy20AConditions call steps past
        /// it. A missing end marker runs i past the array and throws.
        /// </summary>
        public static void ParseLegacy20ALimits(string[] lines, ref int i, ref ProtocolStepModel tempParent) {
            //Read in Limits
            if (lines[i].Contains("[Operating limits]")) {
                // Every line up to the end marker is examined, including the header, which matches
                // none of the three phrases.
                while (!lines[i].Contains("[End operating limits]")) {
                    // Tokens come from a space split after trimming spaces, so the lower value is
                    // the seventh token and the upper the thirteenth; extra spaces inside a line
                    // shift both positions.
                    string[] words = lines[i].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                    if (lines[i].Contains("Stop channel if voltage")) {
                        // Each limit line carries both bounds, e.g. tokens 6 and 12 holding 2.5
                        // and 4.2 give a voltage range of 2.5 to 4.2.
                        tempParent.SLimits.VoltageLowerValue = double.Parse(words[6]);
                        tempParent.SLimits.VoltageUpperValue = double.Parse(words[12]);
                    }
                    if (lines[i].Contains("Stop channel if current")) {
                        tempParent.SLimits.CurrentLowerValue = double.Parse(words[6]);
                        tempParent.SLimits.CurrentUpperValue = double.Parse(words[12]);
                    }
                    if (lines[i].Contains("Stop channel if temperature")) {
                        tempParent.SLimits.TempLowerValue = double.Parse(words[6]);
                        tempParent.SLimits.TempUpperValue = double.Parse(words[12]);
                    }
                    // Advances inside the loop, so the loop ends with i on "[End operating
                    // limits]".
                    i++;
                }
            }
        }

        #endregion

        /******** New Protocol Helper Methods **********/

        /// <summary>
        /// Prevents user from pressing space while in a text box TreeViewExObject
        /// </summary>
        public static void PreventKeyboardInput(object sender, System.Windows.Input.KeyEventArgs e) {
            // Meant to be attached as a key handler: marking the event handled stops the box from
            // receiving a typed space, while other keys and pasted text pass through; pasted
            // spaces are rejected by CustomExpression_Pasting instead.
            if (sender == null || e == null)
            {
                return;
            } else if (e.Key == System.Windows.Input.Key.Space) {
                // Only the space key is suppressed; Shift or other modifiers do not change this,
                // since only e.Key is compared.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Prevents user from inputting an unwanted character into CustomExpressionDouble_TextBox
        /// </summary>
        public static void CustomExpression_Pasting(object sender, DataObjectPastingEventArgs e) {
            // Paste handler that checks the whole clipboard string with
            // CustomExpressionDouble_IsValid and cancels the paste when it fails; it never removes
            // individual characters.
            if (sender == null || e == null)
            {
                return;
            }

            // GetData returns null when the clipboard holds no string form, and the
            // null-conditional keeps ToString from throwing in that case.
            var clipboard = e.DataObject.GetData(typeof(string))?.ToString();
            if (String.IsNullOrEmpty(clipboard))
                return;
            // Empty or non-text clipboard data returned above, so the paste goes ahead unchecked
            // in that case.
            bool isValidExpression = CustomExpressionDouble_IsValid(clipboard);
            if (!isValidExpression)
            {
                // CancelCommand stops the entire paste, so one bad character rejects all of the
                // pasted text.
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Checks to see if ControlList has proper format for CustomExpressionDouble expressions
        /// </summary>
        /// <param name="text">Expression needs to be set into the CustomExpressionDouble expression</param>
        public static bool CustomExpressionDouble_IsValid(string text) {
            // The first pattern matches any character outside parentheses, + - _ * , / ^, the dot,
            // digits and ASCII letters, so spaces, '%' or '=' anywhere make the text invalid.
            var invalidCharRegex = new System.Text.RegularExpressions.Regex(@"[^()+\-_*,/^.0-9a-zA-Z]+");
            // The second pattern detects operators or letters; text without them is treated as a
            // plain number, which may then hold at most one dot: "3.14" passes, "3.1.4" fails,
            // while "x*1.5.2" passes because it contains letters.
            var unExpectedCharRegex = new System.Text.RegularExpressions.Regex(@"[()+\-_*,/^a-zA-Z]+");
            // Avoids checking the input from the custom expressins
            if (!unExpectedCharRegex.IsMatch(text) && text.Count(c => c == '.') > 1)
                return false;
            // Runs after the dot test, so "1 2" fails here because of its space; an empty string
            // matches neither pattern and is accepted.
            if (invalidCharRegex.IsMatch(text))
                return false;
            // Reached only when both tests pass.
            return true;
        }

        /// <summary>
        /// Checks to see if the custom variable is valid. It is valid if it contains at least one alphabetic letter and contains only
        /// letters, numbers or "._-".
        /// </summary>
        /// <param name="text">ext to check for validness for custom variable</param>
        public static bool CustomVariable_IsValid(string text) {

            // The lookahead requires at least one ASCII letter anywhere, and the character class
            // allows only letters, digits, '_', '.' and '-': "a_1" and "1.5a" are valid, "_1" and
            // "12" are not, and an empty string fails because '+' needs one character.
            var validRegex = new System.Text.RegularExpressions.Regex(@"^(?=.*[a-zA-Z])[a-zA-Z0-9_.-]+$");
            if (validRegex.IsMatch(text)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether the current of a step or the right side of any of its conditions, other than variable updates, uses the custom variable
        /// </summary>
        /// <param name="protocolStep">step to be examined</param>
        /// <param name="customVariable">name of the custom variable</param>
        public static bool ConditionExpressionsContainCustomVariable(ControlList protocolStep, string customVariable) {
            // A null step has nothing to search and reports false.
            if (protocolStep == null) {
                return false;
            }

            // The current field is searched with a case-sensitive substring test, unlike the
            // condition test below, so "Var" is found here only when the current holds "Var" in
            // that exact case.
            if (!string.IsNullOrEmpty(protocolStep.Current) && protocolStep.Current.Contains(customVariable)) {
                return true;
            }

            // Matching is by substring, so a variable named "a" also matches right sides such as
            // "abs"; callers get true on the first hit and no count.
            foreach (Condition condition in protocolStep.Conditions) {
                // Update Variable conditions hold the variable name itself on their right side
                // (BuildProtocol registers that value with AddCustomVariable), so including them
                // would always report a use.
                if (condition.ConditionLabel == "Update Variable") {
                    continue;
                }
                foreach (ConditionStatementControl conditionStatement in condition.ConditionStatement) {
                    // Both sides are lowered before comparing, so here the match ignores case.
                    if (conditionStatement.rightSideCondition.ToLower().Contains(customVariable.ToLower())) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Method that gets the default configuration save name
        /// </summary>
        /// <param name="UserName">current user selected</param>
        /// <returns>Returns the default configuration, if not present returns an empty configuration</returns>
        /// <remarks>This functionality has been migrated to ConfigurationBaseService</remarks>
        [Obsolete("DefaultConfigurationSaveName is deprecated, please use ConfigurationBaseService.INSTANCE.DefaultConfiguration.SaveName instead.")]
        public static ConfigurationModel DefaultConfiguration(string UserName) {
            // Reads the Default subfolder's configuration base file and returns one model built
            // from its last line that has at least five fields; any failure returns the model as
            // far as it got, with no exception passed on.
            ConfigurationModel config = new ConfigurationModel();

            try
            {
                (string defaultInfo, FileActionState fileState) = FileUtils.ReadAllText(GlobalData.UserConfigurationPath + UserName + "\\Default\\ConfigurationBase.txt");

                // A missing or unreadable file returns the freshly constructed model, whose fields
                // are whatever ConfigurationModel's constructor leaves.
                if (fileState != FileActionState.SUCCESS)
                {
                    return config;
                }

                // An empty file returns the same untouched model.
                if (string.IsNullOrEmpty(defaultInfo))
                {
                    return config;
                }

                // Splits on GlobalAssociations.lineFeed, the same separator used by the other
                // configuration readers below.
                string[] lines = defaultInfo.Split(GlobalAssociations.lineFeed);

                // Each qualifying line overwrites the same model, so with several entries the last
                // one wins.
                foreach (string line in lines)
                {

                    if (string.IsNullOrEmpty(line)) {

                        continue;

                    }

                    // The header line "[Configuration Base:]" has no commas, so it splits into one
                    // field and is skipped by the length check.
                    string[] words = line.Split(new char[] { ',' });
                    if (words.Length < 5)
                    {
                        continue;
                    }

                    // A bad number or date throws into the catch; fields already set, possibly
                    // from an earlier line, stay in the returned model.
                    config.ID = int.Parse(words[0]);
                    config.UserName = words[1];
                    config.SaveName = words[2];
                    config.Description = words[3];
                    config.Date = DateTime.Parse(words[4]);
                    // The flag is forced to true instead of reading the sixth field, so five-field
                    // lines are accepted here.
                    config.IsDefault = true;
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed; execution continues to the return below with the partly
                // filled model.
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception caught while fetching Default configuration save name", e.StackTrace);
            }

            // Never null; callers get an empty model when nothing could be read.
            return config;

        }


        /// <summary>
        /// Method that load the user's existing configuration bases
        /// </summary>
        /// <param name="UserName">current user selected</param>
        /// <returns>a List of obserable configmodels</returns>
        /// <remarks>This functionality has been migrated to ConfigurationBaseService</remarks>
        [Obsolete("OldConfigurationBases is deprecated, please use ConfigurationBaseService.INSTANCE.GetAllConfigurationBases instead.")]
        public static ObservableCollection<ConfigurationModel> OldConfigurationBases(string UserName) {
            // Parses the user's configuration base file into one model per line with at least five
            // fields; on any exception everything parsed so far is dropped and an empty collection
            // is returned.
            ObservableCollection<ConfigurationModel> config = new ObservableCollection<ConfigurationModel>();
            try
            {
                (string configContent, FileActionState fileState) = FileUtils.ReadAllText(GlobalData.UserConfigurationPath + UserName + "\\ConfigurationBase.txt");

                // Missing or unreadable files give an empty collection, not null.
                if (fileState != FileActionState.SUCCESS)
                {
                    return config;
                }

                if (string.IsNullOrEmpty(configContent))
                {
                    return config;
                }

                string[] lines = configContent.Split(GlobalAssociations.lineFeed);
                foreach (string line in lines)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // The header line and any line with fewer than five comma-separated fields are
                    // skipped.
                    string[] words = line.Split(new char[] { ',' });
                    if (words.Length < 5)
                    {
                        continue;
                    }

                    // IsDefault is never read here, so every entry keeps the constructor's value
                    // for it.
                    ConfigurationModel configVar = new ConfigurationModel();

                    configVar.ID = int.Parse(words[0]);
                    configVar.UserName = words[1];
                    configVar.SaveName = words[2];
                    configVar.Description = words[3];
                    configVar.Date = DateTime.Parse(words[4]);
                    // Entries keep file order.
                    config.Add(configVar);
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception caught while fetching Default configuration save name", e.StackTrace);
                // A fresh empty collection replaces the partial one, so one bad line hides every
                // entry in the file.
                return new ObservableCollection<ConfigurationModel>();
            }

            return config;

        }

        /// <summary>
        /// Method that loads migrated users configuration bases
        /// The method finds the different users who have migrated to the nCharger and loads thier configuration bases
        /// </summary>
        /// <returns>a list of configuration objects</returns>
        /// <remarks>This functionality has been migrated to ConfigurationBaseService</remarks>
        [Obsolete("MigratedConfigurationBases is deprecated, please use ConfigurationBaseService.INSTANCE.GetAllConfigurationBases instead.")]
        public static List<ConfigurationModel> MigratedConfigurationBases() {
            // Reads the configuration base file in every subfolder of the user configuration root
            // and merges all their entries into one list; each folder is parsed inside its own
            // try, so one bad file affects only its own folder.
            List<ConfigurationModel> migratedConfig = new List<ConfigurationModel>();

            // The folder listing below is not guarded by a try, so a missing root folder throws
            // out of this method.
            DirectoryInfo directory = new DirectoryInfo(GlobalData.UserConfigurationPath);

            // An empty root returns an empty list before any file access.
            if (Directory.GetDirectories(directory.FullName).Count() == 0)
            {
                return migratedConfig;
            }

            // Each subfolder is treated as one user's folder.
            foreach (System.IO.DirectoryInfo dir in directory.GetDirectories())
            {
                // An exception ends parsing of this folder only; entries already added from
                // earlier lines of the same file stay in the result.
                try
                {
                    (string configContent, FileActionState fileState) = FileUtils.ReadAllText(GlobalData.UserConfigurationPath + dir + "\\ConfigurationBase.txt");

                    if (fileState != FileActionState.SUCCESS)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(configContent))
                    {
                        continue;
                    }

                    string[] lines = configContent.Split(GlobalAssociations.lineFeed);

                    foreach (string line in lines)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }

                        string[] words = line.Split(new char[] { ',' });
                        if (words.Length < 5)
                        {
                            continue;
                        }

                        ConfigurationModel configVar = new ConfigurationModel();

                        configVar.ID = int.Parse(words[0]);
                        configVar.UserName = words[1];
                        configVar.SaveName = words[2];
                        configVar.Description = words[3];
                        configVar.Date = DateTime.Parse(words[4]);
                        // The sixth field is read here, so a five-field line throws
                        // IndexOutOfRangeException and the rest of that file is skipped.
                        configVar.IsDefault = bool.Parse(words[5]);
                        migratedConfig.Add(configVar);
                    }


                }
                catch (Exception e)
                {
                    // Logged per folder, and the loop moves on to the next folder.
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception caught while fetching Default configuration save name", e.StackTrace);
                }

            }

            return migratedConfig;
        }



        /// <summary>
        /// Parses old protocols to protocol step models
        /// </summary>
        public static List<ProtocolStepModel> parseOld20AmpText(string[] lines, ref int start) {
            // Walks legacy 20 A text from start and turns each recognized block into a
            // ProtocolStepModel; a repeat block recurses and returns at its "[End repeat]",
            // writing that index back through start. A top-level call without an end-repeat line
            // reads to the end of the array and leaves start unchanged.
            List<ProtocolStepModel> tempList = new List<ProtocolStepModel>();
            ProtocolStepModel temp = new ProtocolStepModel();
            // After a block is read, i sits on the block's end-marker line; the headers tested
            // below never match end markers, and the loop's i++ then moves past it.
            for (int i = start; i < lines.Length; i++) {
                // Each block gets fresh condition lists and limits, and its while loop alternates
                // the condition and limit readers until the end marker; the header line itself is
                // consumed by the first ParseLegacy20AConditions call. A block without its end
                // marker runs past the array and throws.
                if (lines[i].Contains("[Open circuit storage]")) {
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.Storage };
                    temp.StepConditions = new List<StepConditionModel>();
                    temp.SLimits = new StepLimitsModel();
                    List<ConditionDetailsModel> SaveConditions = new List<ConditionDetailsModel>();
                    List<ConditionDetailsModel> EndConditions = new List<ConditionDetailsModel>();
                    // Both readers share i by reference, so whichever one reaches a section
                    // advances the position for the other.
                    while (!lines[i].Contains("[End storage]")) {
                        ParseLegacy20AConditions(lines, ref i, ref temp, ref SaveConditions, ref EndConditions);
                        ParseLegacy20ALimits(lines, ref i, ref temp);
                    }
                    // End-step conditions are always added before save conditions, and both are
                    // added even when empty.
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "End step", ConditionDetails = EndConditions });
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "Save data", ConditionDetails = SaveConditions });
                    tempList.Add(temp);
                }
                // The charge, discharge and both CC-CV blocks below follow the same pattern as
                // storage, differing only in step type and end marker.
                if (lines[i].Contains("[Constant current charge]")) {
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.Charge };
                    temp.StepConditions = new List<StepConditionModel>();
                    temp.SLimits = new StepLimitsModel();
                    List<ConditionDetailsModel> SaveConditions = new List<ConditionDetailsModel>();
                    List<ConditionDetailsModel> EndConditions = new List<ConditionDetailsModel>();
                    while (!lines[i].Contains("[End charge]")) {
                        ParseLegacy20AConditions(lines, ref i, ref temp, ref SaveConditions, ref EndConditions);
                        ParseLegacy20ALimits(lines, ref i, ref temp);
                    }
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "End step", ConditionDetails = EndConditions });
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "Save data", ConditionDetails = SaveConditions });
                    tempList.Add(temp);
                }
                if (lines[i].Contains("[Constant current discharge]")) {
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.Discharge };
                    temp.StepConditions = new List<StepConditionModel>();
                    temp.SLimits = new StepLimitsModel();
                    List<ConditionDetailsModel> SaveConditions = new List<ConditionDetailsModel>();
                    List<ConditionDetailsModel> EndConditions = new List<ConditionDetailsModel>();
                    while (!lines[i].Contains("[End discharge]")) {
                        ParseLegacy20AConditions(lines, ref i, ref temp, ref SaveConditions, ref EndConditions);
                        ParseLegacy20ALimits(lines, ref i, ref temp);
                    }
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "End step", ConditionDetails = EndConditions });
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "Save data", ConditionDetails = SaveConditions });
                    tempList.Add(temp);
                }
                if (lines[i].Contains("[CC-CV charge]")) {
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.cccvCharge };
                    temp.StepConditions = new List<StepConditionModel>();
                    temp.SLimits = new StepLimitsModel();
                    List<ConditionDetailsModel> SaveConditions = new List<ConditionDetailsModel>();
                    List<ConditionDetailsModel> EndConditions = new List<ConditionDetailsModel>();
                    while (!lines[i].Contains("[End CCCV charge]")) {
                        ParseLegacy20AConditions(lines, ref i, ref temp, ref SaveConditions, ref EndConditions);
                        ParseLegacy20ALimits(lines, ref i, ref temp);
                    }
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "End step", ConditionDetails = EndConditions });
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "Save data", ConditionDetails = SaveConditions });
                    tempList.Add(temp);
                }
                if (lines[i].Contains("[CC-CV discharge]")) {
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.cccvDischarge };
                    temp.StepConditions = new List<StepConditionModel>();
                    temp.SLimits = new StepLimitsModel();
                    List<ConditionDetailsModel> SaveConditions = new List<ConditionDetailsModel>();
                    List<ConditionDetailsModel> EndConditions = new List<ConditionDetailsModel>();
                    while (!lines[i].Contains("[End CCCV discharge]")) {
                        ParseLegacy20AConditions(lines, ref i, ref temp, ref SaveConditions, ref EndConditions);
                        ParseLegacy20ALimits(lines, ref i, ref temp);
                    }
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "End step", ConditionDetails = EndConditions });
                    temp.StepConditions.Add(new StepConditionModel() { ConditionType = "Save data", ConditionDetails = SaveConditions });
                    tempList.Add(temp);
                }
                // A repeat header needs its count on the very next line; without it TimesToLoop
                // keeps its default and the steps are still read as children.
                if (lines[i].Contains("[Repeat the step(s) below]")) {
                    // Repeat steps get no condition lists or limits here, and BuildProtocol gives
                    // them none either.
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.Repeat };
                    // Reading lines[i + 1] throws if the repeat header is the last line.
                    if (lines[i + 1].Contains("[Repeat count")) {
                        // For "[Repeat count 5]\r" the tokens are "[Repeat", "count", "5]\r";
                        // dropping the last two characters of the third leaves "5".
                        string[] words = lines[i + 1].Trim((char)Chars.SPACE).Split((char)Chars.SPACE);
                        temp.TimesToLoop = int.Parse(words[2].Substring(0, words[2].Length - 2));
                    }
                    // Moves to the count line so the nested call starts there; that line matches
                    // no header and is passed over.
                    i++;
                    // The nested parse moves i to the matching "[End repeat]", so the outer loop
                    // continues after the repeated block; that line ends the nested list, not this
                    // one.
                    temp.ChildProtocolStepList = parseOld20AmpText(lines, ref i);
                    tempList.Add(temp);
                    continue;
                }
                // Increment steps carry no conditions or limits, and nothing is read after the
                // header.
                if (lines[i].Contains("[Increment the cycle counter]")) {
                    temp = new ProtocolStepModel() { StepType = GlobalData.StepType.Increment };
                    tempList.Add(temp);
                }
                // Returning here ends only the nested list; the index is handed back through start
                // so the caller can resume after it.
                if (lines[i].Contains("[End repeat]")) {
                    start = i;
                    return tempList;
                }

            }
            // Reached when no end-repeat line exists from this point on.
            return tempList;
        }

        /// <summary>
        /// Converts legacy text lines into a ProtocolModel tagged with the currently selected
        /// charger, not with anything stored in the file; any parse error gives null.
        /// </summary>
        public static ProtocolModel ConvertLegacyProtocolToProtocolModel(string[] protocolSteps) {
            var protocol = new ProtocolModel();
            // The charger is set before parsing, so even the null path has used the current
            // selection.
            protocol.Charger = MainWindow.ChargerSelected;
            try
            {
                // Any exception from the parser, such as a bad number, an unknown step type or an
                // index past the end, discards everything built so far.
                protocol.ProtocolStepList = BuildLegacyProtocolStepList(protocolSteps, 3); //first protocol step text is on line 3
                return protocol;
            }
            catch (Exception e)
            {
                // The method name is written as a literal here rather than taken from reflection
                // as elsewhere.
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), "ConvertLegacyProtocolToProtocolModel", e.Message, e.StackTrace);
                return null;
            }

        }

        /// <summary>
        /// Writes the text to a temporary file first and then copies it over the target file
        /// </summary>
        /// <param name="path">path of the target file</param>
        /// <param name="json">text to be written</param>
        /// <returns>True only when the text was written and copied over the target</returns>
        public static bool SafeFileSave(string path, string json) {
            // The temporary file sits beside the target with ".tmp" appended, e.g. "protocol.json"
            // gives "protocol.json.tmp", so both are on the same volume.
            string tempPath = path + ".tmp";
            try
            {
                // If writing the temporary file fails, the target is never touched and false is
                // returned; the finally block still removes the temporary file.
                if (!FileUtils.WriteAllText(tempPath, json).Item1)
                {
                    return false;
                }
                // The copy overwrites the target only once the full text is on disk, so a failed
                // write never truncates an existing target.
                if (!FileUtils.Copy(tempPath, path, true).Item1)
                {
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Failed to replace file: " + path, string.Empty);
                    return false;
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occurred while writing file: " + path, e.StackTrace);
                return false;
            }
            finally
            {
                // Runs on every path, including both early returns and the exception, so no
                // temporary file is left behind by a completed call.
                FileUtils.Delete(tempPath);
            }

            return true;
        }

        /// <summary>
        /// Builds the protocol step list from the lines in a file
        /// </summary>
        /// <param name="lines">lines in a protocol file</param>
        /// <param name="start">line to start indexing (first step starts at top of lines)</param>
        public static List<ProtocolStepModel> BuildLegacyProtocolStepList(string[] lines, int start) {

            // Parses bracketed legacy lines: the character after the first '[' picks the step
            // type, lines without ':' are condition or limit lines for the most recent step, and
            // repeat and composite blocks recurse on their child lines. Any format error throws,
            // which ConvertLegacyProtocolToProtocolModel turns into null.
            List<ProtocolStepModel> protocolStepList = new List<ProtocolStepModel>();

            // The same variable carries the current step across iterations, so condition lines
            // attach to whichever step header came last.
            ProtocolStepModel newProtocolStep = new ProtocolStepModel();

            for (int i = start; i < lines.Length; i++)
            {
                // Only truly empty strings are skipped; a line holding just a carriage return goes
                // on to be classified.
                if (string.IsNullOrEmpty(lines[i]))
                {
                    continue;
                }

                // Once this header appears, the whole array is handed to the 20 A parser starting
                // from the start index of this call rather than from i, and its result replaces
                // any steps already collected here.
                if (lines[i].Contains("[Protocol operating limits]"))
                {
                    return parseOld20AmpText(lines, ref start);
                }

                // For "[1: ..." the '[' is at 0 and the code character is at 1; a line without '['
                // gets IndexOf -1, so stepCodeIndex becomes 0 and the line's first character is
                // used.
                int stepCodeIndex = lines[i].IndexOf('[') + 1;
                bool spaceFound = false;
                // spaceFound is set exactly when the line has no ':', which is what routes the
                // line to the condition parser further down.
                if (lines[i].IndexOf(':') == -1 && lines[i] != "")
                {
                    spaceFound = true;
                }

                // Codes 0 to 4 and 8, 9, p and r only create the step; it is added to the list
                // when its following condition lines are processed, so such a step with no
                // following line lacking ':' is never added.
                if (lines[i][stepCodeIndex] == '0')
                {
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.Storage };
                }
                else if (lines[i][stepCodeIndex] == '1')
                {
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.Charge };
                }
                else if (lines[i][stepCodeIndex] == '2')
                {
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.Discharge };
                }
                else if (lines[i][stepCodeIndex] == '3')
                {
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.cccvCharge };
                }
                else if (lines[i][stepCodeIndex] == '4')
                {
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.cccvDischarge };
                }
                else if (lines[i][stepCodeIndex] == '5')
                {
                    // Repeat steps are complete after this branch: count, children and the list
                    // entry are all handled here.
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.Repeat };
                    // GetNthIndex returns the position just after the start of the second ':', and
                    // the increment moves one more character on.
                    int countStart = GetNthIndex(lines[i], ":", 2);
                    ++countStart;

                    // GetNthIndex gives the position after the 't' of "time", and the decrement
                    // brings it back onto that 't'.
                    int countEnd = GetNthIndex(lines[i], "time", 1);
                    --countEnd;

                    // A repeat header holds the loop count between the second ':' and the word
                    // "time". countStart is already past that colon, and countEnd steps back from
                    // just after the 't' to the space before it.
                    string strNums = lines[i].Substring(countStart, countEnd - countStart);
                    // With the second ':' at index 10, countStart is 12; with "time" starting at
                    // 15, countEnd is 15, so Substring(12, 3) takes the count plus the space
                    // before "time", which int.Parse accepts as trailing white space.
                    var loopcount = int.Parse(strNums);
                    newProtocolStep.TimesToLoop = loopcount;
                    // Children are the following lines indented with more leading spaces than the
                    // repeat header; e.g. a header with 2 leading spaces takes every next line
                    // with 3 or more and stops at the first with 2 or fewer, which includes an
                    // empty line.
                    int lines_to_skip = 0;

                    // count number of childs
                    int span = lines[i].Length - lines[i].TrimStart((char)Chars.SPACE).Length;

                    // Leading spaces are counted as length minus TrimStart length; tabs are not
                    // trimmed by TrimStart(SPACE), so they do not count as indentation.
                    for (int j = i + 1; j < lines.Length; j++)
                    {
                        if (lines[j].Length - lines[j].TrimStart((char)Chars.SPACE).Length <= span)
                            break;
                        else
                            lines_to_skip += 1;
                    }

                    // The children are copied into their own array so the recursive call can start
                    // at index 0 and cannot run into the parent's later lines.
                    string[] childs = new string[lines_to_skip];
                    for (int j = 0; j < lines_to_skip; j++)
                    {
                        childs[j] = lines[i + j + 1];
                    }

                    newProtocolStep.ChildProtocolStepList = new List<ProtocolStepModel>();
                    // The nested call applies every rule here, so repeats nest to any depth.
                    newProtocolStep.ChildProtocolStepList = BuildLegacyProtocolStepList(childs, 0);

                    // Skips the children; the for loop's increment then lands on the first line
                    // after the block.
                    i = i + lines_to_skip;

                    newProtocolStep.StepType = GlobalData.StepType.Repeat;
                    protocolStepList.Add(newProtocolStep);
                }
                else if (lines[i][stepCodeIndex] == '6')
                {
                    // Increment steps are added at once and take no condition lines.
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.Increment };
                    protocolStepList.Add(newProtocolStep);
                }
                //below are new protocol type options that did not exist before
                else if (lines[i][stepCodeIndex] == '8')
                {
                    //insert constant power charge here
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.ConstantPowerCH };
                }
                else if (lines[i][stepCodeIndex] == '9')
                {
                    //insert constant power discharge here
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.ConstantPowerDCH };
                }
                else if (lines[i][stepCodeIndex] == 'p')
                {
                    //insert Const Res Charge Here
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.ConstantResistanceCH };
                }
                else if (lines[i][stepCodeIndex] == 'r')
                {
                    //insert Const res dis here
                    newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.ConstantResistanceDCH };
                }
                else
                {
                    // Code '7' lines and the protocol limit headers, compared after trimming and
                    // upper-casing, are skipped entirely, including the current and voltage
                    // parsing at the bottom of the loop.
                    if (lines[i][stepCodeIndex] == '7' || lines[i].Trim().ToUpper().StartsWith("[PROTOCOLOCLIMITS") || lines[i].Trim().ToUpper().StartsWith("[PROTOCOLCCCLIMITS") || lines[i].Trim().ToUpper().StartsWith("[PROTOCOLCCDLIMITS") || lines[i].Trim().ToUpper().StartsWith("[PROTOCOLCCCVCLIMITS") || lines[i].Trim().ToUpper().StartsWith("[PROTOCOLCCCVDLIMITS"))
                    {
                        continue;
                    }

                    // A composite block starts at an "[x:" line that is not a CompositeEnd line
                    // and is stored as a repeat step with its inner lines as children.
                    if (lines[i][stepCodeIndex] == 'x' && lines[i].Contains("CompositeEnd") == false)
                    {
                        newProtocolStep = new ProtocolStepModel() { StepType = GlobalData.StepType.Repeat };
                        // A single pass, so the composite runs its children once.
                        newProtocolStep.TimesToLoop = 1;

                        // j counts the lines scanned from the composite header up to and including
                        // its matching end line.
                        int j = i;
                        int numberOfSteps = 0;


                        // Nesting is tracked by +1 for each "[x:" opener and -1 for each
                        // CompositeEnd; e.g. opener at i, one step at i+1, end at i+2 gives counts
                        // 1, 1, 0 and stops with j = i + 3.
                        for (int k = j; k < lines.Length; k++)
                        {
                            j++;
                            if (lines[k].Contains("[x:"))
                            {
                                if (lines[k].Contains("CompositeEnd"))
                                    numberOfSteps--;
                                else
                                    numberOfSteps++;
                            }
                            if (numberOfSteps == 0)
                            {
                                break;
                            }
                        }

                        // In that example j - i is 3 and the decrement makes 2, so the children
                        // are the step line and the CompositeEnd line; the latter is ignored in
                        // the nested call because its ':' blocks the condition branch and its
                        // "[x:" blocks the current parsing.
                        j = j - i;
                        j--;

                        // Without a matching end line the scan runs to the last line and every
                        // remaining line becomes a child.
                        string[] childs = new string[j];

                        // i moves forward with each copied line, so afterwards it sits on the
                        // CompositeEnd line and the outer loop continues after it.
                        for (int k = 0; k < j; k++)
                        {
                            childs[k] = lines[i + 1];
                            i++;
                        }

                        // Children are parsed from index 0 of their own array, so nested
                        // composites and repeats are handled by the same rules.
                        newProtocolStep.ChildProtocolStepList = BuildLegacyProtocolStepList(childs, 0);

                        protocolStepList.Add(newProtocolStep);

                    }
                    else if (spaceFound == true && lines[i] != "" && lines[i].Contains("Composite") == false)
                    {
                        // Condition lines: every line from here up to the next step header or any
                        // line containing "Composite" belongs to the current step.
                        int j = i;
                        // The header test looks for the bracketed code followed by ':' anywhere in
                        // the line; '7' and 'x' headers are not in the list, so only a "Composite"
                        // line stops the scan at those.
                        while (j < lines.Length && !lines[j].Contains("[0:") && !lines[j].Contains("[1:") && !lines[j].Contains("[2:") &&
                            !lines[j].Contains("[3:") && !lines[j].Contains("[4:") && !lines[j].Contains("[5:") &&
                            !lines[j].Contains("[6:") && !lines[j].Contains("[8:") && !lines[j].Contains("[9:") &&
                            !lines[j].Contains("[r:") && !lines[j].Contains("[p:") && !lines[j].Contains("Composite"))
                        {
                            j++;
                        }
                        // z walks the condition lines; an empty line ends the block early, and the
                        // outer i is later moved to wherever z stopped.
                        int z = i;
                        while (z < j)
                        {
                            // Stopping at an empty line leaves the remaining lines before j to be
                            // read by the outer loop.
                            if (lines[z] == "")
                            {
                                break;
                            }

                            // A new condition object is built for each line, even for StepLimit
                            // and Protocol lines, which are skipped before it is used.
                            StepConditionModel tmpCond = new StepConditionModel();

                            // The modifier stays unset for lines naming none of these three
                            // phrases.
                            if (lines[z].Contains("Any time"))
                            {
                                tmpCond.ConditionModifier = "Any time";
                            }
                            else if (lines[z].Contains("During CV"))
                            {
                                tmpCond.ConditionModifier = "During CV";
                            }
                            else if (lines[z].Contains("During CC"))
                            {
                                tmpCond.ConditionModifier = "During CC";
                            }


                            // Matching is case-sensitive and in this order, so a line mentioning
                            // both "End step" and "Save data" becomes an End step condition.
                            if (lines[z].Contains("End step"))
                            {
                                tmpCond.ConditionType = "End step";
                            }
                            else if (lines[z].Contains("Save data"))
                            {
                                tmpCond.ConditionType = "Save data";
                            }
                            else if (lines[z].Contains("End protocol"))
                            {
                                tmpCond.ConditionType = "End protocol";
                            }
                            else if (lines[z].Contains("End loop"))
                            {
                                tmpCond.ConditionType = "End loop";
                            }
                            else if (lines[z].Contains("Pause protocol"))
                            {
                                tmpCond.ConditionType = "Pause protocol";
                            }
                            else
                            {
                                // StepLimit lines replace the step's limits; Protocol lines are
                                // passed over; any other line falls through and is parsed as a
                                // condition with no type set.
                                if (lines[z].Contains("StepLimit"))
                                {
                                    // ReadStepLimits reads fixed token offsets from the
                                    // "StepLimit" token on this line.
                                    newProtocolStep.SLimits = ReadStepLimits(lines, z);
                                    z++;
                                    continue;
                                }
                                // "End protocol" and "Pause protocol" were taken above; this
                                // catches only other lines containing the capitalized word.
                                if (lines[z].Contains("Protocol"))
                                {
                                    z++;
                                    continue;
                                }
                            }



                            // countString counts whole space-separated tokens, so "order" adds
                            // nothing to the "or" count and an "or" glued to punctuation is not
                            // counted.
                            int countOr = countString("or", lines[z]);
                            int countAnd = countString("and", lines[z]);

                            // Each joiner is keyed by its position, which GetNthIndex reports as
                            // one past the joiner's leading space; if a counted word has no space
                            // on one side, GetNthIndex returns -1, and a second -1 key makes Add
                            // throw.
                            Dictionary<int, string> hash = new Dictionary<int, string>();
                            for (int temp = 1; temp <= countOr; temp++)
                            {
                                // The nth "or" token is paired with the nth " or " substring, so
                                // both counts must agree for the positions to be right.
                                hash.Add(GetNthIndex(lines[z], " or ", temp), " or ");
                            }
                            for (int count3 = 1; count3 <= countAnd; count3++)
                            {
                                hash.Add(GetNthIndex(lines[z], " and ", count3), " and ");
                            }

                            // The joiners are keyed by their position in the line and sorted in
                            // line order, so each clause ends at the next joiner.
                            var sortedByIndexList = hash.OrderBy(x => x.Key);

                            // Starts empty, so a line that takes neither branch below still adds a
                            // condition with no details.
                            tmpCond.ConditionDetails = new List<ConditionDetailsModel>();


                            // Single-clause lines without joiners are parsed here; lines naming
                            // one of the six global-limit keys skip detail parsing and add a
                            // condition with an empty detail list.
                            if (countOr == 0 && countAnd == 0 &&
                                !lines[z].Contains("GCMaxTemp") && !lines[z].Contains("GCMinTemp") &&
                                !lines[z].Contains("GCMaxCurrent") && !lines[z].Contains("GCMinCurrent") &&
                                !lines[z].Contains("GCMaxVoltage") && !lines[z].Contains("GCMinVoltage"))
                            {
                                // GetNthIndex puts c one past the start of "when", and adding 4
                                // skips the word and the character after it; in "…when voltage >
                                // 4.2 V]" the clause becomes "voltage > 4.2 V".
                                int c = GetNthIndex(lines[z], "when", 1);
                                c += "when".Length;
                                int d = lines[z].IndexOf("]");
                                // The clause runs up to the first ']' in the line; a line without
                                // ']' gives IndexOf -1 and Substring throws.
                                string CondStatement = lines[z].Substring(c, d - c);

                                // "voltage > 4.2 V" splits into ["voltage", ">", "4.2", "V"]; a
                                // two-word left side gives five tokens, which
                                // GetConditionStatements joins back into four.
                                string[] condStatements = GetConditionStatements(CondStatement.TrimEnd());

                                ConditionDetailsModel tmpDetails = new ConditionDetailsModel();

                                // The left side must match an entry of the legacy left-side list
                                // ignoring case, and the list's own spelling is kept; no match
                                // gives null and the check below throws.
                                tmpDetails.LeftSideCondition = GetConditionFromList(condStatements[0].Trim(), GlobalData.LegacyLeftSideConditions);

                                // Two capacity labels are renamed to the step-capacity spellings
                                // used by the current condition lists.
                                if (tmpDetails.LeftSideCondition == "capacity")
                                {
                                    tmpDetails.LeftSideCondition = "Step Capacity";
                                }
                                if (tmpDetails.LeftSideCondition == "(%)capacity")
                                {
                                    tmpDetails.LeftSideCondition = "(%) Step Capacity";
                                }

                                // The operator is looked up the same way, in the legacy operator
                                // list.
                                tmpDetails.ConditionOperator = GetConditionFromList(condStatements[1].Trim(), GlobalData.LegacyOperatorConditions);

                                tmpDetails.RightSideCondition = condStatements[2];
                                // The right side is stored as text but must parse as a double, so
                                // a custom expression here throws and makes the whole conversion
                                // return null.
                                if (!double.TryParse(condStatements[2], out _))
                                {
                                    throw new Exception("Incorrect right side condition value.");
                                }

                                // A unit token with "when" attached is cut before it, e.g. "Vwhen"
                                // becomes "V".
                                string newRightSideUnits = condStatements[3].Trim();
                                if (newRightSideUnits.IndexOf("when") != -1)
                                {
                                    newRightSideUnits = newRightSideUnits.Substring(0, newRightSideUnits.IndexOf("when"));
                                }

                                // A unit not in the legacy unit list becomes null and triggers the
                                // throw below.
                                tmpDetails.RightSideUnits = GetConditionFromList(newRightSideUnits, GlobalData.LegacyRightSideConditionUnits);

                                // Any unmatched part throws, so one bad condition line fails the
                                // entire protocol.
                                if (tmpDetails.RightSideUnits == null || tmpDetails.LeftSideCondition == null || tmpDetails.ConditionOperator == null || tmpDetails.RightSideCondition == null)
                                {
                                    throw new Exception("File structure incorrect");
                                }
                                tmpCond.ConditionDetails.Add(tmpDetails);
                            }
                            else if (countOr != 0 || countAnd != 0)
                            {
                                // Multi-clause lines: the first clause runs from after the first
                                // "when" to the first joiner, and each later clause starts after
                                // its own "when".
                                int c = GetNthIndex(lines[z], "when", 1);
                                c += "when".Length;
                                // The first clause ends at the first joiner in the line.
                                int d = lines[z].IndexOf(sortedByIndexList.First().Value);
                                // d is the start of the first joiner, including its leading space,
                                // so the clause ends just before " or " or " and ".
                                string CondStatement = lines[z].Substring(c, d - c);
                                string[] condStatements = GetConditionStatements(CondStatement.TrimEnd());
                                ConditionDetailsModel tmpDetails = new ConditionDetailsModel();
                                tmpDetails.LeftSideCondition = GetConditionFromList(condStatements[0].Trim(), GlobalData.LegacyLeftSideConditions);

                                if (tmpDetails.LeftSideCondition == "capacity")
                                {
                                    tmpDetails.LeftSideCondition = "Step Capacity";
                                }
                                if (tmpDetails.LeftSideCondition == "(%)capacity")
                                {
                                    tmpDetails.LeftSideCondition = "(%) Step Capacity";
                                }

                                tmpDetails.ConditionOperator = GetConditionFromList(condStatements[1].Trim(), GlobalData.LegacyOperatorConditions);
                                tmpDetails.RightSideCondition = condStatements[2];
                                if (!double.TryParse(condStatements[2], out _))
                                {
                                    throw new Exception("Incorrect right side condition value.");
                                }

                                // The same "when" trimming as in the single-clause branch applies
                                // to the first clause only.
                                string newRightSideUnits = condStatements[3].Trim();
                                if (newRightSideUnits.IndexOf("when") != -1)
                                {
                                    newRightSideUnits = newRightSideUnits.Substring(0, newRightSideUnits.IndexOf("when"));
                                }

                                tmpDetails.RightSideUnits = GetConditionFromList(newRightSideUnits, GlobalData.LegacyRightSideConditionUnits);

                                if (tmpDetails.RightSideUnits == null || tmpDetails.LeftSideCondition == null || tmpDetails.ConditionOperator == null || tmpDetails.RightSideCondition == null)
                                {
                                    throw new Exception("File structure incorrect");
                                }

                                tmpCond.ConditionDetails.Add(tmpDetails);





                                // Clause n + 1 starts after the (n + 2)th "when" in the line, so
                                // every clause after a joiner must repeat the word "when" or
                                // GetNthIndex returns -1 and the substring is taken from the wrong
                                // place.
                                for (int count2 = 0; count2 < hash.Count; count2++)
                                {
                                    // For "…when voltage > 4.2 V or when current < 1 A]" the
                                    // second clause starts after the second "when" and, being the
                                    // last, ends at ']'.
                                    c = GetNthIndex(lines[z], "when", count2 + 2);
                                    c += "when".Length;
                                    // A middle clause ends at the next joiner's key, which points
                                    // at the joiner's first letter; the space before it is left in
                                    // the clause and removed by TrimEnd.
                                    if (count2 + 1 < hash.Count)
                                    {
                                        d = sortedByIndexList.ElementAt(count2 + 1).Key;
                                    }
                                    else
                                    {
                                        d = lines[z].IndexOf("]");
                                    }

                                    // The joiner words only split the line; whether a clause
                                    // followed "and" or "or" is not stored in the details.
                                    CondStatement = lines[z].Substring(c, d - c);
                                    condStatements = GetConditionStatements(CondStatement.TrimEnd());

                                    tmpDetails = new ConditionDetailsModel();

                                    tmpDetails.LeftSideCondition = GetConditionFromList(condStatements[0].Trim(), GlobalData.LegacyLeftSideConditions);

                                    if (tmpDetails.LeftSideCondition == "capacity")
                                    {
                                        tmpDetails.LeftSideCondition = "Step Capacity";
                                    }
                                    if (tmpDetails.LeftSideCondition == "(%)capacity")
                                    {
                                        tmpDetails.LeftSideCondition = "(%) Step Capacity";
                                    }

                                    tmpDetails.ConditionOperator = GetConditionFromList(condStatements[1].Trim(), GlobalData.LegacyOperatorConditions);
                                    tmpDetails.RightSideCondition = condStatements[2];
                                    if (!double.TryParse(condStatements[2], out _))
                                    {
                                        throw new Exception("Incorrect right side condition value.");
                                    }
                                    // Later clauses do not get the "when" trimming applied to the
                                    // first clause's unit.
                                    tmpDetails.RightSideUnits = GetConditionFromList(condStatements[3].Trim(), GlobalData.LegacyRightSideConditionUnits);
                                    if (tmpDetails.RightSideUnits == null || tmpDetails.LeftSideCondition == null || tmpDetails.ConditionOperator == null || tmpDetails.ConditionOperator == null)
                                    {
                                        throw new Exception("File structure incorrect");
                                    }

                                    tmpCond.ConditionDetails.Add(tmpDetails);
                                }
                            }

                            // If the step's condition list is null, the parsed condition is
                            // dropped without an error.
                            if (newProtocolStep.StepConditions != null)
                            {
                                newProtocolStep.StepConditions.Add(tmpCond);
                            }

                            // Also reached after a parsed condition line; StepLimit and Protocol
                            // lines advanced and continued above.
                            z++;
                        }



                        //PARSE STEP TYPE AND STEPLIMITS

                        if (newProtocolStep.StepType == GlobalData.StepType.NONE)
                        {
                            // Thrown when the lines before any step header are conditions, so the
                            // variable still holds the initial step with no type.
                            throw new Exception("Unknown step type detected.");
                        }

                        // Non-repeat, non-increment steps are added only here, after their
                        // conditions have been read.
                        protocolStepList.Add(newProtocolStep);

                        // The outer loop's increment then lands on z, the first line not consumed:
                        // the next step header or the empty line that stopped the block.
                        i = z - 1;
                    }
                }

                // Header lines of current-bearing types get their current and voltage read here;
                // storage, repeat, increment, '7', composite and condition lines are all excluded.
                if (lines[i] != "" && lines[i][stepCodeIndex] != '5' && lines[i].Contains("[6:") == false
                    && lines[i][stepCodeIndex] != '7' && lines[i][stepCodeIndex] != '0'
                    && spaceFound == false && lines[i].IndexOf(':') != -1 && lines[i].Contains("[x:") == false)
                {


                    string newCurrentUnits = "0.0";
                    int initialCurrentIndex = HelperMethods.GetNthIndex(lines[i], ":", 2);
                    initialCurrentIndex++;
                    int finalCurrentIndex = lines[i].IndexOf(" A ");
                    // Splitting on single spaces and then dropping empty entries makes runs of
                    // spaces harmless for the token positions below.
                    string[] currentStringArray = lines[i].Split(new char[] { ' ' });
                    List<string> currentStringArrayList = currentStringArray.ToList();
                    // For "[1: Charge: 0.5 mA to 4.2 V]" the tokens are "[1:", "Charge:", "0.5",
                    // "mA", "to", "4.2", "V]".
                    currentStringArrayList.RemoveAll(str => String.IsNullOrEmpty(str));
                    currentStringArray = currentStringArrayList.ToArray();
                    // The third token is the current value, "0.5" in that example; fewer than
                    // three tokens throws.
                    newCurrentUnits = currentStringArray[2];

                    // The fourth token is the unit text, "mA" in that example, stored as written.
                    string newCurrentUnitSelected = currentStringArray[3];

                    GlobalData.IUnits temp = HelperMethods.ConvertStringToIUnits(newCurrentUnitSelected);

                    // The unit string is kept exactly as it appears in the file, without
                    // normalizing its case.
                    newProtocolStep.CurrentUnitSelected = newCurrentUnitSelected;
                    newProtocolStep.Current = newCurrentUnits;

                    string newVoltageSelected = "0.0";
                    // GetNthIndex returns the position after the leading space of " to ", and
                    // adding 3 moves to the first character after it.
                    initialCurrentIndex = HelperMethods.GetNthIndex(lines[i], " to ", 1);
                    // GetNthIndex returns the position one past the start of the match, so adding
                    // Length - 1 lands just after " to ". A missing " to " stays -1.
                    if (initialCurrentIndex != -1)
                        initialCurrentIndex += " to ".Length - 1;
                    // In the example the voltage runs from just after " to " up to the " V" that
                    // follows it, giving "4.2".
                    finalCurrentIndex = lines[i].IndexOf(" V");
                    // If " to " or " V" is absent, or " V" comes first, the voltage keeps "0.0".
                    if (initialCurrentIndex != -1 && finalCurrentIndex != -1 && finalCurrentIndex > initialCurrentIndex)
                        newVoltageSelected = lines[i].Substring(initialCurrentIndex, finalCurrentIndex - initialCurrentIndex);
                    // Set even when the fallback "0.0" is kept.
                    newProtocolStep.Voltage = newVoltageSelected;
                }
            }

            // Steps are returned in file order, with repeat and composite children nested under
            // their parents.
            return protocolStepList;
        }

        /// <summary>
        /// Returns the Description text of every EIS_TYPE member; a member without a
        /// DescriptionAttribute contributes an empty string, and equal descriptions collapse into
        /// one set entry.
        /// </summary>
        public static HashSet<String> GetAllGamryEISModels() {
            HashSet<String> models = new HashSet<String>();
            // Enum.GetValues lists members in ascending value order, but HashSet keeps no order,
            // so callers must not rely on the iteration order.
            foreach (EIS_TYPE eisType in Enum.GetValues(typeof(EIS_TYPE))) 
                models.Add(eisType.GetDescription());
            return models;
        }

        /// <summary>
        /// Extension method: reads the DescriptionAttribute on the enum field that matches the
        /// value, returning an empty string when there is none or anything fails.
        /// </summary>
        public static string GetDescription(this Enum value) {
            try
            {
                Type type = value.GetType();
                // GetName returns null for a value with no named member, such as a cast integer,
                // which skips straight to the empty result.
                string name = Enum.GetName(type, value);
                if (name != null)
                {
                    FieldInfo field = type.GetField(name);
                    if (field != null)
                    {
                        // The attribute is looked up on the field reflection finds for that member
                        // name, so renaming a member keeps its description.
                        if (Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attr)
                        {
                            return attr.Description;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace);
            }
            // Also the result after a logged exception.
            return string.Empty;
        }

        /// <summary>
        /// Inverse of GetDescription: returns the first member, in Enum.GetValues order, whose
        /// description equals the argument exactly and case-sensitively.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description) where T : Enum {
            foreach (T val in Enum.GetValues(typeof(T)))
            {
                // Each member's attributes are read by reflection on every call, so the cost grows
                // with the member count.
                if (GetDescription(val) == description)
                {
                    return val;
                }
            }

            // No fallback member; a text with no match always throws ArgumentException.
            throw new ArgumentException($"Enum value with description '{description}' not found in {typeof(T).Name}");
        }

        /// <summary>
        /// Reads one StepLimit line into a StepLimitsModel by fixed token offsets from the token
        /// containing "StepLimit": offsets 11 and 12 hold temperature, 15 and 16 voltage, 19 and 20
        /// current.
        /// </summary>
        private static StepLimitsModel ReadStepLimits(string[] lines, int l) {
            StepLimitsModel limitsTmp = new StepLimitsModel();

            // Splitting on single spaces keeps empty tokens, so an extra space anywhere moves
            // every offset after it.
            string[] words = lines[l].Split((char)Chars.SPACE);
            int i = 0;
            // Without a "StepLimit" token the offsets are counted from the first token of the
            // line.
            for (int j = 0; j < words.Length; j++)
            {
                if (words[j].Contains("StepLimit"))
                {
                    i = j;
                    break;
                }
            }

            // The first five values are parsed directly, so a bad token or a short line throws and
            // fails the whole legacy conversion.
            limitsTmp.TempLowerValue = double.Parse(words[i + 11]);
            limitsTmp.TempUpperValue = double.Parse(words[i + 12]);
            limitsTmp.VoltageLowerValue = double.Parse(words[i + 15]);
            limitsTmp.VoltageUpperValue = double.Parse(words[i + 16]);
            limitsTmp.CurrentLowerValue = double.Parse(words[i + 19]);
            // The last token may end in "]" followed by a carriage return or in just "]", so both
            // trimmed forms are prepared.
            string lowercaseCurrent1 = words[i + 20].Replace("]\r", "");
            string lowercaseCurrent2 = words[i + 20].Replace("]", "");
            // The first form that parses wins; if neither does, the upper current keeps the
            // model's default instead of throwing.
            if (double.TryParse(lowercaseCurrent1, out double tmpCurrent))
            {
                limitsTmp.CurrentUpperValue = tmpCurrent;
            }
            else if (double.TryParse(lowercaseCurrent2, out tmpCurrent))
            {
                limitsTmp.CurrentUpperValue = tmpCurrent;
            }

            // Values not present on the line, such as time or capacity, stay at StepLimitsModel's
            // defaults.
            return limitsTmp;
        }

        /// <summary>
        /// Case-insensitive lookup returning the list's own spelling, e.g. "VOLTAGE" gives
        /// "voltage" when the list holds that; no match, null or empty input gives null, which
        /// callers treat as a format error.
        /// </summary>
        private static string GetConditionFromList(string condition, List<string> conditionList) {

            // Guards the Trim below from a null argument.
            if (string.IsNullOrEmpty(condition))
            {
                return null;
            }

            // The argument is trimmed but the list entries are compared as stored, so an entry
            // with padding never matches.
            return conditionList.FirstOrDefault(conditionUnit => string.Equals(conditionUnit, condition.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Splits a clause on spaces; a five-token clause is treated as having a two-word left side
        /// and shifted into the four-slot layout callers read.
        /// </summary>
        private static string[] GetConditionStatements(string conditionStatement) {

            // Single-space split, so a doubled space adds an empty token and changes the count.
            string[] conditionStatements = conditionStatement.Split((char)Chars.SPACE);

            // "step time > 5 minutes" becomes ["step time", ">", "5", "minutes", "minutes"]; the
            // array keeps its length 5, and callers read only indexes 0 to 3.
            if (conditionStatements.Length == 5) {
                conditionStatements[0] = conditionStatements[0] + " " + conditionStatements[1];
                conditionStatements[1] = conditionStatements[2];
                conditionStatements[2] = conditionStatements[3];
                conditionStatements[3] = conditionStatements[4];
            }

            return conditionStatements;
        }


        /// <summary>
        /// Checks to see if the Condition is an End Step type. <para>
        /// Condition types include:<para>
        /// End Loop,
        /// End step,
        /// End Protocol,
        /// Pause Protocol.
        /// </para>
        /// </para>
        /// </summary>
        /// <param name="conditionLabel">Condition's label to be checked</param>
        public static bool IsEndStepType(string conditionLabel) {
            // Exact, case-sensitive comparison against four condition labels; e.g. "End Step" with
            // a capital S returns false.
            if (conditionLabel == "End step" || conditionLabel == "End loop" || conditionLabel == "End protocol" || conditionLabel == "Pause protocol") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts space-separated tokens equal to s exactly and case-sensitively, e.g. "or" in "a
        /// or b or c" gives 2, while "or\r" or "Or" count nothing.
        /// </summary>
        public static int countString(string s, string line) {
            string[] lineSplit = line.Split((char)Chars.SPACE);
            int count = 0;
            // Empty tokens from doubled spaces never equal a non-empty s, so they are harmless.
            foreach (string temp in lineSplit) {
                if (temp.Equals(s)) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Builds the current unit choices in a fixed order for display; the texts come from each
        /// member's Description.
        /// </summary>
        public static ObservableCollection<string> GetCurrentUnits() {
            ObservableCollection<string> currentMeasurment = new ObservableCollection<string>();
            currentMeasurment.Add(GlobalData.IUnits.A.GetDescription());
            currentMeasurment.Add(GlobalData.IUnits.mA.GetDescription());
            currentMeasurment.Add(GlobalData.IUnits.mAg.GetDescription());
            // uA is added by its member name rather than its description; ConvertStringToIUnits
            // lowers that to "ua", which it maps back to uA.
            currentMeasurment.Add(GlobalData.IUnits.uA.ToString());
            currentMeasurment.Add(GlobalData.IUnits.Ag.GetDescription());
            currentMeasurment.Add(GlobalData.IUnits.uAg.GetDescription());
            currentMeasurment.Add(GlobalData.IUnits.Cxx.GetDescription());
            currentMeasurment.Add(GlobalData.IUnits.xxC.GetDescription());
            return currentMeasurment;
        }

        /// <summary>
        /// Modifies the SLimits of each ControlList based on whether or not the protocol allows editing of the SLimits. 
        /// This allows protocols to restrict editing of some limits.
        /// </summary>
        /// <param name="TreeList">the ControlList treeview containing nodes and children</param>
        public static void UpdateSLimits(ObservableCollection<ControlList> TreeList) {
            // Walks the step tree, descending into loops, and for each step with limits overwrites
            // the groups the protocol marks non-editable with the loaded configuration's defaults
            // for the same label.
            foreach (var controlNode in TreeList) {
                // Loop nodes are handled through their children and then still reach the range
                // checks at the bottom of this iteration.
                if (controlNode.IsLoop) {
                    UpdateSLimits(controlNode.ChildControlList);
                } else if (controlNode.SLimitData != null) {
                    // Fields that the protocol marks as not editable are reset to the default
                    // limits of the loaded configuration. Increment steps and steps without
                    // defaults keep their values.
                    LimitData currDefaults = ConfigurationService.INSTANCE.LoadedConfiguration.ControlPanels?.FirstOrDefault(c => c.ControlLabel == controlNode.ControlLabel)?.SLimitData;
                    if ("Increment Cycle Counter".Equals(controlNode.ControlLabel) || currDefaults == null) {
                        continue;
                    }
                    if (!controlNode.SLimitData.CanEditCurrent) {
                        controlNode.SLimitData.CurrentOperationLowerValue = currDefaults.CurrentOperationLowerValue;
                        controlNode.SLimitData.CurrentOperationUpperValue = currDefaults.CurrentOperationUpperValue;
                    }
                    if (!controlNode.SLimitData.CanEditVoltage) {
                        controlNode.SLimitData.VoltageOperationLowerValue = currDefaults.VoltageOperationLowerValue;
                        controlNode.SLimitData.VoltageOperationUpperValue = currDefaults.VoltageOperationUpperValue;
                    }
                    if (!controlNode.SLimitData.CanEditTemp) {
                        controlNode.SLimitData.TempOperationLowerValue = currDefaults.TempOperationLowerValue;
                        controlNode.SLimitData.TempOperationUpperValue = currDefaults.TempOperationUpperValue;
                    }
                }

                // The continue above skips these checks too, so increment steps and steps without
                // defaults are not range-checked here.
                ControlList.CheckVoltageRange(controlNode);
                ControlList.CheckCurrentRange(controlNode, controlNode.CurrentUnitSelected);
            }
        }

        /// <summary>
        /// Save all control steps to a file 
        /// <para>Prefix of the first line has to remain consistent; 
        /// otherwise the logic to determine the roles in the project folder won't work. </para>
        /// </summary>
        /// <param name="filePath">Full path to the file name</param>
        /// <param name="protocolControlList">List, order the control list</param>
        /// <returns> True, if successfully save. Otherwise false.</returns>
        public static bool saveProtocolToFile(String filePath, ObservableCollection<ControlList> protocolControlList) {
            // Converts the editor tree to a ProtocolModel, serializes it as indented JSON and
            // writes it straight to filePath; readProtocolFromFile reads this form back.
            try
            {
                // Null steps or an empty path are logged and reported as false rather than thrown.
                if (protocolControlList == null || string.IsNullOrEmpty(filePath))
                {
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Write Protocol to file failed, called with null protocolControlList or file path", string.Empty);
                    return false;
                }

                // An unknown step label throws inside the conversion and ends in the catch below,
                // so nothing is written in that case.
                ProtocolModel protocolModel = ConvertProtocolToProtocolModel(protocolControlList);
                String jsonText = JsonService.SerializeObject(protocolModel, Newtonsoft.Json.Formatting.Indented);
                // Returns the success flag of the write; a failed write leaves whatever the file
                // utility produced.
                return FileUtils.WriteAllText(filePath, jsonText).Item1;

            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Data files hold their header at fixed lines: the eighth line names the protocol file,
        /// the fifteenth carries the version and the eighteenth the protocol JSON (indexes 7, 14
        /// and 17); any failure is logged and gives null.
        /// </summary>
        public static ProtocolModel readProcessedDataFileForProtocolModel(string fileName) {

            try
            {
                if (fileName == null)
                {
                    throw new Exception("The file name is null");
                }

                if (!System.IO.File.Exists(fileName))
                {
                    throw new Exception("The given file doesnt exist in that path.");
                }

                IEnumerable<string> fileLines = System.IO.File.ReadAllLines(fileName);

                // Files with fewer than 18 lines return null without an entry in the log.
                if (fileLines != null && fileLines.Count() >= 18) {

                    // The arguments go in the order version line, protocol-name line, protocol
                    // line, matching CalcParsedProtocol's parameters.
                    return CalcParsedProtocol(fileLines.ElementAt(14), fileLines.ElementAt(7), fileLines.ElementAt(17));
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog("HelperMethods", System.Reflection.MethodBase.GetCurrentMethod().Name, "Error occurred when parsing protocol from data file: " + e.Message, e.StackTrace);
            }

            // Reached for short files, for missing files after logging, and for failed parses.
            return null;
        }

        /// <summary>
        /// Returns a created ProtocolModel. Returns null if any of the three parameters are not set or if file version is lower than version 2.10
        /// </summary>
        /// <param name="versionNumberLine">The line that contains version number</param>
        /// <param name="protocolFileNameLine">The line that contains the protocol file name</param>
        /// <param name="protocolLine">The line that contains the protocol JSON object</param>
        private static ProtocolModel CalcParsedProtocol(string versionNumberLine, string protocolFileNameLine, string protocolLine) {
            // Deserializes the protocol only when both header labels are present and the version
            // is not below 2.10.0, as checked by MigrationService.IsLessThanVersion; older or
            // unlabeled files give null.
            try
            {
                // Any null or empty line returns null before version parsing.
                if (string.IsNullOrEmpty(versionNumberLine) || string.IsNullOrEmpty(protocolFileNameLine) || string.IsNullOrEmpty(protocolLine))
                {
                    return null;
                }

                // The labels "Version: " and "Protocol: " must appear with the trailing space, and
                // matching is case-sensitive.
                if (versionNumberLine.Contains("Version: ") && protocolFileNameLine.Contains("Protocol: "))
                {
                    // The whole version line is passed in, so IsLessThanVersion receives the label
                    // along with the number.
                    if (!MigrationService.IsLessThanVersion(versionNumberLine, 2, 10, 0))
                    {
                        // The protocol line at line 17 in a data file needs to be a json
                        ProtocolModel retProtocolModel = JsonService.DeserializeObject<ProtocolModel>(protocolLine);
                        return retProtocolModel;
                    }
                }

            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog("HelperMethods", System.Reflection.MethodBase.GetCurrentMethod().Name, "Error occurred when parsing protocol from data file: " + e.Message, e.StackTrace);
            }

            return null;

        }

        /// <summary>
        /// Reads a JSON protocol file parses it into a protocolModel, returns said protocol Model
        /// </summary>
        /// <param name="fileName">File path to the protocol</param>
        public static ProtocolModel readProtocolFromFile(string fileName) {

            // Tries the file as JSON first and falls back to the legacy text parser on any
            // deserialization exception, so a damaged JSON file is also passed to the legacy
            // parser.
            string fileContent;
            try {
                // Only the content element is used; an exception from the read returns null at
                // once.
                fileContent = FileUtils.ReadAllText(fileName).Item1;
            } catch (Exception e) {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Error reading protocol: " + e.Message, e.StackTrace);
                return null;
            }

            // The bare catch below catches everything, so any failure here, not only a format
            // mismatch, leads to the legacy path.
            try {
                ProtocolModel protocolModel = JsonService.DeserializeObject<ProtocolModel>(fileContent);
                return protocolModel;
            } catch {
                //Old Protocol Import
                string[] protocolSteps = fileContent.Split((char)Chars.LINE_FEED);
                // Legacy text is split on line feed only, leaving carriage returns on the lines,
                // which the legacy parsers allow for in several places.
                return ConvertLegacyProtocolToProtocolModel(protocolSteps);
            }
        }

        /// <summary>
        /// Gets the index of a nth instance of a particular substring in a string
        /// </summary>
        /// <param name="s">string to be examined</param>
        /// <param name="t">desired substring</param>
        /// <param name="n">nth substring desired</param>
        public static int GetNthIndex(string s, string t, int n) {
            // Returns one past the start of the nth match rather than the start itself, e.g.
            // GetNthIndex("a:b:c", ":", 2) finds ':' at 1 and then at 3 and returns 4, the index
            // of 'c'; callers adjust for that offset.
            int count = 0;
            int c = 0;
            // The search resumes one character after each match start, so overlapping matches
            // count: in "aaa", "aa" is found at 0 and again at 1.
            while ((c = s.IndexOf(t, c)) != -1)
            {
                // Incrementing before the count test is what makes the return value one past the
                // match start.
                c++;
                count++;
                if (count == n)
                {
                    return c;
                }
            }
            // Too few matches, or n of zero or less, gives -1.
            return -1;
        }

        /// <summary>
        /// True for one address of the form name@domain.tld, with no spaces; null or empty is not
        /// valid.
        /// </summary>
        public static bool IsValidEmailAddress(string email) {
            return !string.IsNullOrEmpty(email) && System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        /// <summary>
        /// Inserts the item at the index when the list reaches that far, otherwise adds it at the
        /// end.
        /// </summary>
        public static void AddOrInsert<T>(this List<T> list, int index, T item) {
            // For a list of 3, index 3 inserts at the end, index 5 or -1 appends, and index 1
            // shifts the later items up by one.
            if (index >= 0 && index <= list.Count)
                list.Insert(index, item);
            else
                list.Add(item);
        }

        /// <summary>
        /// Returns false only when the whole text consists of ASCII letters, digits, '_', '.', '-'
        /// and optionally spaces; anything else, including a regex failure, returns true.
        /// </summary>
        public static bool ContainsFunnyCharacters(string text, bool includeSpaces) {
           
            string regEx;
            // With includeSpaces set, a space is added to the allowed set; an empty string matches
            // either pattern and returns false.
            if (includeSpaces)
            {
                regEx = @"^[a-zA-Z0-9_. -]*$";
            }
            else
            {
                regEx = @"^[a-zA-Z0-9_.-]*$";
            }

           try
            {
                // Regex.IsMatch throws ArgumentNullException for null text, which the catch logs,
                // so null is reported as containing such characters.
                if (System.Text.RegularExpressions.Regex.IsMatch(text, regEx))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Error reading regex for NoFunnyCharacters and string: " + text, e.StackTrace);
            }

            // Reached on a non-matching text and after a logged exception alike.
            return true;
        }

        /// <summary>
        /// Converts a time to hours: "minutes" divides by 60 and "seconds" by 3600, e.g. 90 minutes
        /// gives 1.5; any other text, including "Hours" with a capital, is returned as is.
        /// </summary>
        public static double ActualTime(double T, String TUnits) {
            switch (TUnits) {
                case "hours":
                    return T;
                case "minutes":
                    return T / 60;
                case "seconds":
                    return T / 3600;
                default:
                    return T;
            }
        }

        /// <summary>
        /// Converts a capacity to Ah: milli and micro units divide by 1000 and 1000000, and
        /// per-gram units multiply by grams, e.g. 500 mAh/g with 2 g gives 500 * 2 / 1000 = 1 Ah.
        /// </summary>
        public static double ActualCapacity(double cap, double grams, CUnits CUnits) {
            switch (CUnits) {
                case BrinoRix.CUnits.Ah:
                    return cap;
                case BrinoRix.CUnits.mAh:
                    return cap / 1000;
                case BrinoRix.CUnits.uAh:
                    return cap / 1000000;
                case BrinoRix.CUnits.Ahg:
                    return cap * grams;
                case BrinoRix.CUnits.mAhg:
                    return cap * grams / 1000;
                case BrinoRix.CUnits.uAhg:
                    return cap * grams / 1000000;
                default:
                    return cap;

            }
        }

        /// <summary>
        /// Converts a voltage to volts; only "V" and " mV" with its leading space are recognized,
        /// and the match is exact, so "mV" without the space falls to the default and is returned
        /// unscaled.
        /// </summary>
        public static double ActualVoltage(double V, String VUnits) {
            switch (VUnits) {
                case "V":
                    return V;
                // e.g. 4200 with " mV" gives 4.2.
                case " mV":
                    return V / 1000;
                default:
                    return V;
            }
        }

        /// <summary>
        /// Maps unit text to CUnits after lowering it, accepting both 'u' and 'μ' and forms with or
        /// without "/g"; null, empty and unknown text all become Ah with a log entry.
        /// </summary>
        public static CUnits ConvertStringToCUnits(String s) {
            if (String.IsNullOrEmpty(s)) {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Capacity Unit Error", "Null string received while fetching Capacity units, defaulting to Ah");
                return CUnits.Ah;
            }

            // Lowering first makes "mAh", "MAH" and "mah" all map to mAh.
            switch (s.ToLower()) {
                case "ah":
                    return CUnits.Ah;
                case "mah":
                    return CUnits.mAh;
                case "uah":
                    return CUnits.uAh;
                case "μah":
                    return CUnits.uAh;
                case "ah/g":
                    return CUnits.Ahg;
                case "ahg":
                    return CUnits.Ahg;
                case "mah/g":
                    return CUnits.mAhg;
                case "mahg":
                    return CUnits.mAhg;
                case "uah/g":
                    return CUnits.uAhg;
                case "μah/g":
                    return CUnits.uAhg;
                // "uag" and "μag" are also accepted and map to the per-gram micro unit.
                case "uag":
                    return CUnits.uAhg;
                case "μag":
                    return CUnits.uAhg;
                default:
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Capacity Unit Error", "Invalid string received while fetching Capacity units, defaulting to Ah");
                    return CUnits.Ah;
            }
        }


        /// <summary>
        /// Converts a current to amperes: milli and micro divide by 1000 and 1000000, per-gram
        /// units multiply by the static Mass, and the two rate units use the static Capacity, so
        /// both fields must be set before converting those units.
        /// </summary>
        public static double ActualCurrent(double I, GlobalData.IUnits IUnits) {
            switch (IUnits) {
                case GlobalData.IUnits.A:
                    return I;
                case GlobalData.IUnits.mA:
                    return I / 1000;
                case GlobalData.IUnits.uA:
                    return I / 1000000;
                case GlobalData.IUnits.Ag:
                    // With Mass 2, an Ag value of 0.5 gives 1 A.
                    return I * Mass;
                case GlobalData.IUnits.mAg:
                    return I / 1000 * Mass;
                case GlobalData.IUnits.uAg:
                    return I / 1000000 * Mass;
                case GlobalData.IUnits.Cxx:
                    // Capacity divided by the value, e.g. Capacity 2 and value 4 give 0.5 A; a
                    // value of 0 gives positive infinity under double division rather than an
                    // exception.
                    return Capacity / I;
                case GlobalData.IUnits.xxC:
                    return I * Capacity;
                default:
                    return I;
            }
        }

        /// <summary>
        /// Maps unit text to IUnits after lowering it; null, empty and unknown text become A, with
        /// a log entry that names the text for unknown cases.
        /// </summary>
        public static GlobalData.IUnits ConvertStringToIUnits(String s) {
            if (String.IsNullOrEmpty(s)) {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Current Unit Error", "Null string received while fetching Current units, defaulting to A");
                return GlobalData.IUnits.A;
            }

            // Lowering first makes "mA", "MA" and "ma" equivalent.
            switch (s.ToLower()) {
                case "a":
                    return GlobalData.IUnits.A;
                case "ma":
                    return GlobalData.IUnits.mA;
                case "ag":
                    return GlobalData.IUnits.Ag;
                case "a/g":
                    return GlobalData.IUnits.Ag;
                // The rate units are accepted only as "c/xx" and "xx-c".
                case "c/xx":
                    return GlobalData.IUnits.Cxx;
                case "mag":
                    return GlobalData.IUnits.mAg;
                case "ma/g":
                    return GlobalData.IUnits.mAg;
                case "ua":
                    return GlobalData.IUnits.uA;
                case "μa":
                    return GlobalData.IUnits.uA;
                case "uag":
                    return GlobalData.IUnits.uAg;
                case "μag":
                    return GlobalData.IUnits.uAg;
                case "ua/g":
                    return GlobalData.IUnits.uAg;
                case "μa/g":
                    return GlobalData.IUnits.uAg;
                case "xx-c":
                    return GlobalData.IUnits.xxC;
                default:
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Current Unit Error", "Invalid string '" + s + "' received while fetching Current units, defaulting to A. Contact VALTELIN for assistance");
                    return GlobalData.IUnits.A;
            }
        }

        /// <summary>
        /// Returns a TextBlock with wrapping enabled, for use where plain strings would not wrap;
        /// the text is shown as given, with no trimming.
        /// </summary>
        public static TextBlock GetTextBlockWithWrapping(String text) {
            TextBlock tx = new TextBlock();
            tx.Text = text;
            tx.TextWrapping = TextWrapping.Wrap;
            return tx;
        }


        /// <summary>
        /// Returns null if any of the steps don't match the required file format
        /// Converts a protocolmodel to a dynamic sets of controllists
        /// Loop through all the steps of a protocolmodelprotocolstep and creates them into a collection of controllists.
        /// </summary>
        public static ObservableCollection<ControlList> GetReadInProtocols(ProtocolModel protocolModel, Charger charger) {
            // Turns a loaded ProtocolModel into the editor tree for the given charger; a null
            // model, or any exception while building, gives null.
            try
            {
                if (protocolModel == null)
                {
                    return null;
                }

                // On a mismatch the model's Charger is overwritten with the charger passed in, so
                // the caller's model is changed.
                if (protocolModel.Charger != charger)
                {
                    LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Charger Mismatch", "Charger in protocol does not match charger in use. Using charger in protocol");
                    // The change is made to the caller's own model object.
                    protocolModel.Charger = charger;
                }

                // Unknown step types throw inside BuildProtocol and end in the catch below as
                // null.
                ObservableCollection<ControlList> buildProtocol = BuildProtocol(protocolModel.ProtocolStepList);

                return buildProtocol;
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace);
                return null;
            }
        }


        /// <summary>
        ///  Checks to see if control label is a Step Type that should recieve OCV semantics
        ///  e.g. Open Circuit Store, Set Temperature and EIS  
        ///  Returns false if the label is null
        /// </summary>
        public static bool IsOCVLimitType(String controlLabel) {
            // Exact, case-sensitive label match against the same three step kinds that
            // BuildProtocol gives OCV-type limits.
            if (controlLabel == null)
            {
                return false;
            }

            // Any other label, including loops and increment steps, returns false.
            return (controlLabel.Equals("Open Circuit Storage") || controlLabel.Equals("Set Temperature") || controlLabel.Equals("EIS"));
        }

        /// <summary>
        /// Builds the dynamic list of steps and conditions from the protocol list list
        /// </summary>
        /// <param name="protocolStepList">List of steps in a protocol</param>
        public static ObservableCollection<ControlList> BuildProtocol(List<ProtocolStepModel> protocolStepList) {
            // Builds one ControlList per step in order, recursing into repeat children; it has
            // side effects, since legacy limit values may be replaced and Update Variable
            // conditions register custom variables on the main window.
            ObservableCollection<ControlList> tempList = new ObservableCollection<ControlList>();
            foreach (ProtocolStepModel protocolStep in protocolStepList) {
                ControlList temp = new ControlList();
                temp.Conditions = new ObservableCollection<Condition>();


                // Repeat and increment steps skip this block, so they get no limit data, current
                // or voltage.
                if (protocolStep.StepType != GlobalData.StepType.Repeat && protocolStep.StepType != GlobalData.StepType.Increment) {
                    
                    // Storage, temperature and EIS steps get OCV-type limits. Other steps get
                    // Step-type limits, as ControlPanelService gives them.
                    LimitType LimitTypeValue =
                        protocolStep.StepType == GlobalData.StepType.Storage ||
                        protocolStep.StepType == GlobalData.StepType.SetTemperature ||
                        protocolStep.StepType == GlobalData.StepType.EIS  
                        ? LimitType.OCV : LimitType.Step;

                    // A fresh LimitData of the chosen type is always created, even when the step
                    // has no stored limits.
                    temp.SLimitData = new LimitData(LimitTypeValue);
                    // A null SLimits leaves the new LimitData holding its constructor values.
                    HelperMethods.ConvertStepLimitsModelToLimitData(protocolStep.SLimits, temp.SLimitData);

                    // Legacy values are replaced only when the setting is on and only for
                    // Step-type limits; MainWindow.GLimits must be loaded, since the replacements
                    // are taken from it.
                    if (SettingsModel.LoadedSettings.ShowLegacyLimitsPrompt && LimitType.Step == LimitTypeValue && HelperMethods.LimitsContainLegacyValues(temp.SLimitData))
                    {
                        HelperMethods.ReplaceLegacyLimitValues(temp.SLimitData);
                    }

                    if (protocolStep.StepType != GlobalData.StepType.Storage && protocolStep.StepType != GlobalData.StepType.SetTemperature && protocolStep.StepType != GlobalData.StepType.EIS) {
                        // The unit comes first, so the current is checked in its own unit.
                        temp.CurrentUnitSelected = protocolStep.CurrentUnitSelected;
                        temp.Current = protocolStep.Current;
                        temp.Voltage = protocolStep.Voltage;
                        // Flags the node as carrying a current and voltage; storage, temperature
                        // and EIS steps leave this unset.
                        temp.HasCurrentAndVoltage = true;
                    }

                    // Only the temperature target is copied for temperature steps.
                    if (protocolStep.StepType == GlobalData.StepType.SetTemperature) {
                        temp.TemperatureTarget = protocolStep.TemperatureTarget;
                    }

                    // The EIS model object is taken over from the step model as is; it is not
                    // rebuilt.
                    if (protocolStep.StepType == GlobalData.StepType.EIS) {
                        temp.EISModel = protocolStep.GamryEISModel;
                        if (temp.EISModel != null) {
                            switch (temp.EISModel.EISType) {
                                case EIS_TYPE.Galvanostatic_EIS:
                                    // Only the galvanostatic type has a unit rewritten: "(A rms)"
                                    // becomes "A", and other EIS types pass through unchanged.
                                    if ((temp.EISModel as GalvanostaticEISModel).ACCurrentUnits == "(A rms)")
                                        (temp.EISModel as GalvanostaticEISModel).ACCurrentUnits = "A";
                                    break;
                            }
                        }
                    }
                }

                // These labels must match the switch in ConvertProtocolStepToProtocolStepModel for
                // a load and save to return the same step types; step types not listed, such as
                // the constant power and constant resistance types the legacy parser can produce,
                // throw here.
                switch (protocolStep.StepType) {
                    case GlobalData.StepType.Storage:
                        temp.ControlLabel = "Open Circuit Storage";
                        temp.ControlDescription = GlobalData.OpenCurcuitStorageDesc;
                        break;
                    case GlobalData.StepType.Charge:
                        temp.ControlLabel = "Constant Current Charge";
                        temp.ControlDescription = GlobalData.ConstantCurrentChargeDesc;
                        break;
                    case GlobalData.StepType.Discharge:
                        temp.ControlLabel = "Constant Current Discharge";
                        temp.ControlDescription = GlobalData.ConstantCurrentDischargeDesc;
                        break;
                    case GlobalData.StepType.cccvCharge:
                        temp.ControlLabel = "CC-CV Charge";
                        temp.ControlDescription = GlobalData.CCCVChargeDesc;
                        break;
                    case GlobalData.StepType.cccvDischarge:
                        temp.ControlLabel = "CC-CV Discharge";
                        temp.ControlDescription = GlobalData.CCCVDischargeDesc;
                        break;
                    case GlobalData.StepType.Repeat:
                        temp.ControlLabel = "Repeat steps";
                        temp.ControlDescription = GlobalData.LoopDesc;
                        temp.Loop = protocolStep.TimesToLoop;
                        temp.IsLoop = true;
                        temp.ChildControlList = BuildProtocol(protocolStep.ChildProtocolStepList);
                        break;
                    case GlobalData.StepType.Increment:
                        temp.ControlLabel = "Increment Cycle Counter";
                        temp.ControlDescription = GlobalData.IncCycleCounterDesc;
                        break;
                    case GlobalData.StepType.SetTemperature:
                        temp.ControlLabel = "Set Temperature";
                        temp.ControlDescription = GlobalData.SetTemperatureDesc;
                        break;
                    case GlobalData.StepType.EIS:
                        temp.ControlLabel = "EIS";
                        temp.ControlDescription = GlobalData.EISDesc;
                        break;
                    default:
                        throw new Exception("Unknown Step Type Detected");
                }

                // Each step condition becomes a Condition with one statement per detail, keeping
                // their order; a null condition list on the step model throws here.
                foreach (StepConditionModel conditionModel in protocolStep.StepConditions) {
                    Condition conditionTemp = new Condition(temp);
                    conditionTemp.ConditionLabel = conditionModel.ConditionType;
                    conditionTemp.ConditionModifier = conditionModel.ConditionModifier;
                    conditionTemp.ConditionAndOr = conditionModel.ConditionAndOr;
                    ObservableCollection<ConditionStatementControl> conditionStatementsTemp = new ObservableCollection<ConditionStatementControl>();
                    foreach (ConditionDetailsModel conditionDetailsModel in conditionModel.ConditionDetails) {
                        // Update Variable conditions register their right-side value as a custom
                        // variable, so loading a protocol adds its variables to the main window.
                        if (conditionModel.ConditionType == "Update Variable") {
                            // The registration happens once for each detail row of an Update
                            // Variable condition.
                            MainWindow.INSTANCE.AddCustomVariable(conditionDetailsModel.RightSideCondition);
                        }
                        ConditionStatementControl conditionStatementTemp = new ConditionStatementControl(conditionTemp);
                        conditionStatementTemp.LeftSideCondition = conditionDetailsModel.LeftSideCondition;
                        conditionStatementTemp.ConditionOperator = conditionDetailsModel.ConditionOperator;
                        conditionStatementTemp.RightSideCondition = conditionDetailsModel.RightSideCondition;
                        conditionStatementTemp.RightSideUnits = conditionDetailsModel.RightSideUnits;
                        conditionStatementsTemp.Add(conditionStatementTemp);
                    }
                    // The statements are attached after they are all built, so the Condition
                    // receives its collection in one assignment.
                    conditionTemp.ConditionStatement = conditionStatementsTemp;
                    temp.Conditions.Add(conditionTemp);
                }

                tempList.Add(temp);
            }

            return tempList;
        }

        /// <summary>
        /// Shows a do not show again message box only if control label is a set temperature and the
        /// setting to display message is turned on
        /// </summary>
        /// <param name="controlLabel">step type</param>
        public static void ShowSetTemperatureToolTipIfValid(string controlLabel) {
            // Runs only for the temperature step label and only while the setting allows the
            // message.
            if ("Set Temperature".Equals(controlLabel) && SettingsModel.LoadedSettings.ShowSetTemperatureInformation) {
                // Create your own button to customize the Dialog
                Button moreInformationSpecialButton = new Button() {
                    Content = "More Information",
                    IsCancel = false
                };


                // The extra button opens an external product page through the shell's default
                // browser; the dialog is not closed by that click.
                moreInformationSpecialButton.Click += (ss, ee) => {
                     System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.thermal-chambers.example/products/thermal-chambers/") { UseShellExecute = true });
                 };
                
                // The dialog shows the temperature tip text with the extra button; its boolean
                // result decides whether the tip is switched off.
                bool userConfirmation = DialogUtils.ShowDoNotShowAgainErrorDialog(GlobalData.SetTemperatureToolTipLabel, moreInformationSpecialButton);
                if (userConfirmation) {
                    // A true result turns the setting off so the tip is not shown on later
                    // selections.
                    SettingsModel.LoadedSettings.SetShowSetTemperatureInformation(false);
                }
            }
        }

        /// <summary>
        /// Shows a do not show again message box only if control label is an EIS and the
        /// setting to display message is turned on
        /// </summary>
        /// <param name="controlLabel">step type</param>
        public static void ShowEISToolTipIfValid(string controlLabel) {
            // Unlike the temperature tip, this also checks a flag on the main window, so the EIS
            // tip appears at most once per main window instance even while the setting stays on.
            if ("EIS".Equals(controlLabel) && SettingsModel.LoadedSettings.ShowEISTypeInformation && !MainWindow.INSTANCE.AlreadyShownEISTooltip) {
                // The flag is set before the dialog opens, so it is marked as shown whatever the
                // user chooses.
                MainWindow.INSTANCE.AlreadyShownEISTooltip = true;
                // No extra button is passed for the EIS tip.
                bool userConfirmation = DialogUtils.ShowDoNotShowAgainErrorDialog(GlobalData.SetEISStepTypeTipLabel, null);
                if (userConfirmation) {
                    SettingsModel.LoadedSettings.SetShowEISTypeInformation(false);
                }
            }
        }

        /// <summary>
        /// Checks to see if a steps limits match the defaults for a protocol step
        /// and sets the can edit value to true if the values are different.
        /// </summary>
        /// <param name="readInProtocols">read in production protocols</param>
        /// <param name="protocol">the file to update the control against the default values</param>
        public static void UpdateCanEditValues(ObservableCollection<ControlList> readInProtocols, Protocol protocol) {
            // Walks the step tree and turns on editing for any limit group whose values differ
            // from the protocol's defaults for that label; flags are only ever set to true here.
            // This must run before UpdateSLimits, which would otherwise reset the differing groups
            // still marked non-editable.
            foreach (ControlList controlList in readInProtocols) {
                if (controlList.IsLoop) {
                    UpdateCanEditValues(controlList.ChildControlList, protocol);
                } else {
                    // Steps whose label has no default limits are skipped and keep their flags.
                    LimitData defaults = protocol.GetDefaultProtocolLimits(controlList.ControlLabel);
                    if (defaults == null) {
                        continue;
                    }
                    // Comparison is exact double equality, so 4.2 against a default of 4.20000001
                    // counts as a difference and enables editing.
                    if (controlList.SLimitData.TempOperationLowerValue != defaults.TempOperationLowerValue || controlList.SLimitData.TempOperationUpperValue != defaults.TempOperationUpperValue) {
                        controlList.SLimitData.CanEditTemp = true;
                    }
                    if (controlList.SLimitData.VoltageOperationLowerValue != defaults.VoltageOperationLowerValue || controlList.SLimitData.VoltageOperationUpperValue != defaults.VoltageOperationUpperValue) {
                        controlList.SLimitData.CanEditVoltage = true;
                    }
                    if (controlList.SLimitData.CurrentOperationLowerValue != defaults.CurrentOperationLowerValue || controlList.SLimitData.CurrentOperationUpperValue != defaults.CurrentOperationUpperValue) {
                        controlList.SLimitData.CanEditCurrent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a StepLimitsModel and updates a limitData Model 
        /// </summary>
        /// <param name="stepLimitsModel">an input stepLimitsModel to modify</param>
        /// <param name="limitData">an output limitData model to contain the modification</param>
        public static void ConvertStepLimitsModelToLimitData(StepLimitsModel stepLimitsModel, LimitData limitData) {
            // Copies the six operation bounds; either argument being null makes the call do
            // nothing, and the Maximum, Minimum and CanEdit fields are never touched.
            if (stepLimitsModel == null || limitData == null) {
                return;
            }
            // Time and capacity values on the step model are not carried over, since LimitData
            // receives only temperature, voltage and current.
            limitData.TempOperationLowerValue = stepLimitsModel.TempLowerValue;
            limitData.TempOperationUpperValue = stepLimitsModel.TempUpperValue;
            limitData.VoltageOperationLowerValue = stepLimitsModel.VoltageLowerValue;
            limitData.VoltageOperationUpperValue = stepLimitsModel.VoltageUpperValue;
            limitData.CurrentOperationLowerValue = stepLimitsModel.CurrentLowerValue;
            limitData.CurrentOperationUpperValue = stepLimitsModel.CurrentUpperValue;
        }

        /// <summary>
        /// Opens file with their Default Program for the file
        /// </summary>
        public static void OpenFile(string fileLocation) {
            // A missing file shows a dialog and a log entry and returns without trying to open it.
            if (!FileUtils.Exists(fileLocation).Item1) {
                DialogUtils.showModernErrorDialog("The file does not exist. Please contact VALTELIN for further assistance.");
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "File doesnt exist in " + fileLocation, string.Empty);
                return;
            }

            // Any exception from the launch is caught and reported the same way, so the caller
            // gets no exception.
            try {
                // Passing a file path asks the system to open it with the program associated with
                // its type.
                System.Diagnostics.Process.Start(fileLocation);
            } catch (Exception e) {
                DialogUtils.showModernErrorDialog("Unknown Exception occured. Please contact VALTELIN for further assistance.");
                LogService.WriteToErrorLog(typeof(HelperMethods).ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occured. Error Message: " + e.Message, e.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Converts from a list of controlList (protocol) to protocolModel model
        /// </summary>
        /// <param name="protocolControlList">collection of control lists</param>
        public static ProtocolModel ConvertProtocolToProtocolModel(ObservableCollection<ControlList> protocolControlList) {
            // Stamps the model with the selected charger, the current time in the default format
            // and the software version, then converts each top-level step in order; an unknown
            // label throws out to the caller.
            ProtocolModel protocolModel = new ProtocolModel();
            protocolModel.Charger = MainWindow.ChargerSelected;
            // The timestamp is the save time, not the time the protocol was loaded.
            protocolModel.LastUpdated = DateTime.Now.ToString(GlobalData.DefaultDateTimeFormat);
            protocolModel.Version = GlobalData.SoftwareVersion;
            protocolModel.ProtocolStepList = new List<ProtocolStepModel>();
            // Loop children are converted inside ConvertProtocolStepToProtocolStepModel, so only
            // the top level is iterated here.
            foreach (ControlList controlNode in protocolControlList) {
                ProtocolStepModel newProtocolStep = ConvertProtocolStepToProtocolStepModel(controlNode);

                protocolModel.ProtocolStepList.Add(newProtocolStep);
            }

            return protocolModel;
        }

        /// <summary>
        /// Makes all controls and stepLimits in a control list valid
        /// </summary>
        /// <param name="controlList">A controllist to check</param>
        public static void RevalidateControlList(ControlList controlList) {
            // Re-runs the current, voltage and temperature range checks on one step, with the
            // current checked in its own selected unit, and then checks every condition
            // statement's right side.
            ControlList.CheckCurrentOperationRange(controlList, controlList.CurrentUnitSelected);
            ControlList.CheckVoltageOperationRange(controlList);
            ControlList.CheckTemperatureRange(controlList);

            //Additional check to read in GCCV2 Protocol custom conditions and update the boxes accordingly
            foreach (Condition c in controlList.Conditions) {
                // Every statement of every condition is checked, including Update Variable
                // statements.
                foreach (ConditionStatementControl conditionStatement in c.ConditionStatement) {
                    // The statement's own right-side text is passed together with the statement.
                    ConditionStatementControl.CheckRanges(conditionStatement.RightSideCondition, conditionStatement);
                }
            }
        }

        /// <summary>
        /// Converts a controlList to a protocolModel 
        /// </summary>
        /// <param name="protocolStep">protocol step to convert</param>
        public static ProtocolStepModel ConvertProtocolStepToProtocolStepModel(ControlList protocolStep) {
            // Converts one editor step back to a ProtocolStepModel by label, recursing into repeat
            // children; labels outside the listed set throw. This switch is the inverse of the one
            // in BuildProtocol.
            ProtocolStepModel protocolStepModel = new ProtocolStepModel();
            // Labels are matched exactly and case-sensitively.
            switch (protocolStep.ControlLabel) {
                case "Open Circuit Storage":
                    protocolStepModel.StepType = GlobalData.StepType.Storage;
                    break;
                case "Constant Current Charge":
                    protocolStepModel.StepType = GlobalData.StepType.Charge;
                    break;
                case "Constant Current Discharge":
                    protocolStepModel.StepType = GlobalData.StepType.Discharge;
                    break;
                case "CC-CV Charge":
                    protocolStepModel.StepType = GlobalData.StepType.cccvCharge;
                    break;
                case "CC-CV Discharge":
                    protocolStepModel.StepType = GlobalData.StepType.cccvDischarge;
                    break;
                // Children are converted recursively in their tree order.
                case "Repeat steps":
                    protocolStepModel.StepType = GlobalData.StepType.Repeat;
                    protocolStepModel.TimesToLoop = protocolStep.Loop;
                    protocolStepModel.ChildProtocolStepList = new List<ProtocolStepModel>();
                    foreach (ControlList childNode in protocolStep.ChildControlList) {
                        ProtocolStepModel newCNode = ConvertProtocolStepToProtocolStepModel(childNode);
                        protocolStepModel.ChildProtocolStepList.Add(newCNode);
                    }
                    break;
                case "Increment Cycle Counter":
                    protocolStepModel.StepType = GlobalData.StepType.Increment;
                    break;
                case "Set Temperature":
                    protocolStepModel.StepType = GlobalData.StepType.SetTemperature;
                    protocolStepModel.TemperatureTarget = protocolStep.TemperatureTarget;
                    break;
                case "EIS":
                    protocolStepModel.StepType = GlobalData.StepType.EIS;
                    protocolStepModel.GamryEISModel = protocolStep.EISModel;
                    break;
                default:
                    // The exception message ends with the unrecognized label.
                    throw new Exception("Invalid protocol steo type detected." + protocolStep.ControlLabel);
            }

            // Current and voltage are copied for every step type, including storage and loops, so
            // whatever those nodes hold is saved as well.
            protocolStepModel.Current = protocolStep.Current;
            protocolStepModel.Voltage = protocolStep.Voltage;

            // The unit text is copied as is, without normalizing.
            protocolStepModel.CurrentUnitSelected = (protocolStep.CurrentUnitSelected);

            // The condition list is always created, so saved steps never carry a null list and
            // BuildProtocol can iterate it on reload.
            protocolStepModel.StepConditions = new List<StepConditionModel>();
            //Loop through all conditions and convert them to readable format in protocolmodel
            foreach (Condition condition in protocolStep.Conditions) {
                StepConditionModel stepConditionModel = new StepConditionModel();

                // The condition label becomes the ConditionType, the same field BuildProtocol
                // reads back into ConditionLabel.
                stepConditionModel.ConditionType = condition.ConditionLabel;
                stepConditionModel.ConditionModifier = condition.ConditionModifier;
                stepConditionModel.ConditionDetails = new List<ConditionDetailsModel>();
                stepConditionModel.ConditionAndOr = condition.ConditionAndOr;

                // Statements keep their order in the saved model.
                foreach (ConditionStatementControl conditionStatement in condition.ConditionStatement) {

                    ConditionDetailsModel conditionDetailsModel = new ConditionDetailsModel();

                    conditionDetailsModel.LeftSideCondition = conditionStatement.LeftSideCondition;
                    conditionDetailsModel.ConditionOperator = conditionStatement.ConditionOperator;
                    conditionDetailsModel.RightSideCondition = conditionStatement.RightSideCondition;
                    conditionDetailsModel.RightSideUnits = conditionStatement.RightSideUnits;

                    stepConditionModel.ConditionDetails.Add(conditionDetailsModel);
                }

                protocolStepModel.StepConditions.Add(stepConditionModel);
            }

            //Repeat and increment steps have no step limits.
            if (protocolStepModel.StepType != GlobalData.StepType.Repeat && protocolStepModel.StepType != GlobalData.StepType.Increment) {
                // Every other step type needs non-null SLimitData here, which BuildProtocol
                // provides for those types.
                protocolStepModel.SLimits = ConvertLimitDataToStepLimitsModel(protocolStep.SLimitData);
            }

            return protocolStepModel;
        }

        /// <summary>
        /// Converts a limitData model to stepLimitsModel model
        /// </summary>
        /// <param name="limitData">a precursor limit data</param>
        public static StepLimitsModel ConvertLimitDataToStepLimitsModel(LimitData limitData) {
            // Copies the six operation bounds from limitData, which must not be null, then fills
            // the time and capacity fields from the charger defaults.
            StepLimitsModel stepLimitsModel = new StepLimitsModel();
            stepLimitsModel.VoltageLowerValue = limitData.VoltageOperationLowerValue;
            stepLimitsModel.VoltageUpperValue = limitData.VoltageOperationUpperValue;
            stepLimitsModel.CurrentLowerValue = limitData.CurrentOperationLowerValue;
            stepLimitsModel.CurrentUpperValue = limitData.CurrentOperationUpperValue;
            stepLimitsModel.TempLowerValue = limitData.TempOperationLowerValue;
            stepLimitsModel.TempUpperValue = limitData.TempOperationUpperValue;

            //Additional support for deprecated values:
            PopulateDeprecatedValueSupprt(stepLimitsModel);

            return stepLimitsModel;
        }

        /// <summary>
        /// Populates deprecated values based on the defaults for nCharger.
        /// </summary>
        /// <param name="stepLimitsModel">the model to populate values for</param>
        private static void PopulateDeprecatedValueSupprt(StepLimitsModel stepLimitsModel) {
            // Time and capacity bounds come from the selected charger's global constants, not from
            // the step; a charger outside the four cases leaves them at the model's defaults.
            switch (MainWindow.ChargerSelected) {
                case Charger.OneAmp:
                    stepLimitsModel.TimeLowerValue = GlobalData.GlobalLimitsOperationTimeMin1;
                    stepLimitsModel.TimeUpperValue = GlobalData.GlobalLimitsOperationTimeMax1;
                    stepLimitsModel.CapacityLowerValue = GlobalData.GlobalLimitsOperationCapacityMin1;
                    stepLimitsModel.CapacityUpperValue = GlobalData.GlobalLimitsOperationCapacityMax1;
                    break;
                case Charger.TenAmp:
                    stepLimitsModel.TimeLowerValue = GlobalData.GlobalLimitsOperationTimeMin10;
                    stepLimitsModel.TimeUpperValue = GlobalData.GlobalLimitsOperationTimeMax10;
                    stepLimitsModel.CapacityLowerValue = GlobalData.GlobalLimitsOperationCapacityMin10;
                    stepLimitsModel.CapacityUpperValue = GlobalData.GlobalLimitsOperationCapacityMax10;
                    break;
                case Charger.TwentyAmp:
                    stepLimitsModel.TimeLowerValue = GlobalData.GlobalLimitsOperationTimeMin20;
                    stepLimitsModel.TimeUpperValue = GlobalData.GlobalLimitsOperationTimeMax20;
                    stepLimitsModel.CapacityLowerValue = GlobalData.GlobalLimitsOperationCapacityMin20;
                    stepLimitsModel.CapacityUpperValue = GlobalData.GlobalLimitsOperationCapacityMax20;
                    break;
                case Charger.TwoAmp:
                    stepLimitsModel.TimeLowerValue = GlobalData.GlobalLimitsOperationTimeMin2;
                    stepLimitsModel.TimeUpperValue = GlobalData.GlobalLimitsOperationTimeMax2;
                    stepLimitsModel.CapacityLowerValue = GlobalData.GlobalLimitsOperationCapacityMin2;
                    stepLimitsModel.CapacityUpperValue = GlobalData.GlobalLimitsOperationCapacityMax2;
                    break;
            }
        }

    }
}
