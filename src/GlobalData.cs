/*
 * Holds the program's shared constants and defaults: save-file header text, shortcut and
 * configuration paths, step-type names with their descriptions, condition and unit strings,
 * default values, limit tables, unit lists and enums. No logic runs here beyond field
 * initialisation, and every member is static, so callers read or assign values directly through
 * the class. Const members are compile-time literals, while static fields get their initial values
 * once, in textual order, when the class is first touched. That first touch also parses a set of
 * numeric limits from Settings.Default, so one unparsable setting stops the whole class from
 * initialising. The lists and most numeric limits are plain mutable statics that every reader
 * shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrinoRix
{
  /// <summary>
  /// A static class has one set of values per application domain, so assigning any field that is
  /// neither const nor readonly changes what every later reader sees.
  /// </summary>
  public static class GlobalData
  {
    /// <summary>
    /// The two titles differ only in the word before "File", so code that tells a protocol file
    /// from a limit file must compare the whole title and not a shared prefix.
    /// </summary>
    public const string SaveFileHeaderTitle = "Valtelin GALRETIA Protocol File";
    public const string SaveFileHeaderLimitTitle = "Valtelin GALRETIA Limit File";
    /// <summary>
    /// The header version repeats the number in SoftwareVersion as a separate literal, so a version
    /// change must edit both. Being consts, both are copied into any assembly that uses them at
    /// compile time, and those assemblies see a new value only after a rebuild.
    /// </summary>
    public const string SaveFileHeaderVersion = "Version: 2.12.1";
    public const string SoftwareVersion = "2.12.1";
    public const string SaveFileHeaderDateSaveLabel = "Date Saved:";

    public const string ControlDescDefault = "Control Description";
    /// <summary>
    /// Each step type below has a display-name constant followed by a matching ...Desc constant
    /// that holds its long description text.
    /// </summary>
    public const string OpenCurcuitStorage = "Open Circuit Storage";

    /// <summary>
    /// Builds a ClickOnce application-reference (.appref-ms) path under the user's Start menu
    /// Programs folder, nested in vendor and product subfolders. The value is computed once during
    /// class initialisation.
    /// </summary>
    public static readonly string DefaultPlotOldFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.Programs)}\\" +
    $"{"Valtelin"}\\{"GALRETIA"}\\{"Valtelin GALRETIA Plot"}.appref-ms";

    /// <summary>
    /// Same layout as the path above; only the final file name differs.
    /// </summary>
    public static readonly string DefaultControlOldFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.Programs)}\\" +
   $"{"Valtelin"}\\{"GALRETIA"}\\{"Valtelin GALRETIA Control"}.appref-ms";

    /// <summary>
    /// Names the same folder as ConfigurationPath but ends in a backslash, so a file name is
    /// appended here without a separator, while ConfigurationPath needs one.
    /// </summary>
    public static string UserConfigurationPath = @"C:\Valtelin\UserConfigurations\";
    /// <summary>
    /// The two path initialisers below read this field during class initialisation, so it must stay
    /// declared above them. Assigning a new folder later does not update those paths, which keep
    /// the folder captured at first use.
    /// </summary>
    public static string ConfigurationPath = @"C:\Valtelin\UserConfigurations";

    public static readonly string DefaultGALRETIAErrorLogFileDirectory = @"c:\Valtelin\GALRETIA Log Files\ErrorLogs\";
    /// <summary>
    /// Static fields are initialised in textual order, so this line must stay below
    /// DefaultGALRETIAErrorLogFileDirectory. If it moved above, the directory would still be null and
    /// the path would collapse to just "\\ProtocolErrorLog.txt".
    /// </summary>
    public static readonly string DefaultBrinoRixErrorLogFilePath = DefaultGALRETIAErrorLogFileDirectory + "\\ProtocolErrorLog.txt";

    /// <summary>
    /// Inserts one backslash because ConfigurationPath has none at its end, giving the
    /// configuration folder followed by \Settings.txt.
    /// </summary>
    public static readonly string DefaultGALRETIASettingsFilePath = $"{ConfigurationPath}\\{@"Settings.txt"}";
    public static readonly string GALRETIACompanyDetailsFilePath = $"{ConfigurationPath}\\{@"CompanyDetails.txt"}";

    public static readonly string GALRETIACustomerSupportEmail = @"support@cellvendor.example";

    /// <summary>
    /// Ends in a backslash, so a downloaded file name can be appended directly.
    /// </summary>
    public static readonly string DefaultSoftwareUpdatesDownloadDirectory = @"C:\Valtelin\Software\Downloads\";
    public static readonly string VALTELINCustomerAreaURL = @"https://www.cellvendor.example/customer-area/";

    public static readonly string BrinoRixDowloadLink = @"https://www.cellvendor.example/wp-content/uploads/2023/01/valtelin-galretia-protocol-latest.zip";

    public static readonly string VALTELINCustomerKnowledgeBaseURL = @"https://help.cellvendor.example/s/";

    public const string OpenCurcuitStorageDesc = "Lorem ipsum dolor sit amet, a wisi ac eros justo, gravida velit nam a nunc eros, vel non vestibulum aliquam et, " +
      "assumenda odio tortor, felis odio. Sit consectetuer erat id dolor ligula facilisis, at cras" +
      " urna ut mauris dui.";
    public const string Loop = "Repeat steps";

    public const string LoopDesc = "Massa nunc, accumsan non elit euismod consectetuer quam dictum, et nibh " +
      "urna accumsan hac diam in, penatibus fermentum fermentum ut neque turpis, eu consequat. Ac ante quisque dui. ";
    public const string ConstantCurrentCharge = "Constant Current Charge";

    public const string ConstantCurrentChargeDesc = "Sed lacinia, vehicula tristique rhoncus eu ac, condimentum purus pretium eleifend vel dui, " +
      "habitant velit et etiam, metus aptent ultricies metus dui placerat elementum. Leo accumsan nulla" +
      " quam maecenas cursus, aut mi massa ornare, potenti malesuada, habitasse pellentesque mattis in amet, urna nunc sed.";

    public const string ConstantCurrentDischarge = "Constant Current Discharge";

    public const string ConstantCurrentDischargeDesc = "Et vehicula lobortis, porta velit nisl aenean, ipsum eleifend aptent justo ante, sit in risus enim non, " +
      "nulla ligula sed duis. Fusce aptent nunc, integer eu pretium sit libero. Nec est pulvinar. Arcu laoreet lectus volutpat eleifend" +
      " ridiculus nibh, tenetur eget et massa fusce est, tortor pellentesque in a eu neque quis";

    public const string CCCVCharge = "CC-CV Charge";

    public const string CCCVChargeDesc = "Sed lacinia, vehicula tristique rhoncus eu ac, condimentum purus pretium eleifend vel dui, " +
      "habitant velit et etiam, metu.";

    public const string CCCVDischarge = "CC-CV Discharge";
    public const string CCCVDischargeDesc = "maecenas cursus, aut mi massa ornare, potenti malesuada, habitasse pellentesque mattis in amet," +
      " urna nunc sed quis nullam. Tempor quam consectetuer. Justo lorem, etiam sed sodales ferm.";

    public const string IncCycleCounter = "Increment Cycle Counter";

    public const string IncCycleCounterDesc = "maecenas cursus, aut mi massa ornare, potenti malesuada, habitasse pellentesque mattis in amet," +
      " urna nunc sed quis nullam. Tempor quam consectetuer. Justo lorem, etiam sed sodales ferm.";

    public const string SetTemperature = "Set Temperature";

    public const string SetTemperatureDesc = "maecenas cursus, aut mi massa ornare, potenti malesuada, habitasse pellentesque mattis in amet," +
      " urna nunc sed quis nullam. Tempor quam consectetuer. Justo lorem, etiam sed sodales ferm.";

    public const string EIS = "EIS";

    public const string EISDesc = "maecenas cursus, aut mi massa ornare, potenti malesuada, habitasse pellentesque mattis in amet," +
      " urna nunc sed quis nullam. Tempor quam consectetuer. Justo lorem, etiam sed sodales ferm.";

    /// <summary>
    /// "PCCC" is also the start of "PCCCVC" and "PCCCVD", so any StartsWith test must check the two
    /// longer prefixes before it, or CC-CV limits would be taken for constant-current charge
    /// limits.
    /// </summary>
    public const string OpenCurcuitStorageProtocolLimitsPrefix = "POC";
    public const string ConstantCurrentChargeProtocolLimitsPrefix = "PCCC";
    public const string ConstantCurrentDischargeProtocolLimitsPrefix = "PCCD";
    public const string CCCVChargeProtocolLimitsPrefix = "PCCCVC";
    public const string CCCVDischargeProtocolLimitsPrefix = "PCCCVD";

    /// <summary>
    /// Action names, kept apart from the condition labels further down.
    /// </summary>
    public const string EndStep = "End step";
    public const string EndLoop = "End loop";
    public const string EndProtocol = "End protocol";
    public const string PauseProtocol = "Pause protocol";

    public const string SaveData = "Save data";

    public const string UpdateVariable = "Update Variable";


    /// <summary>
    /// "Any time" is the default modifier. The other two restrict a condition to the
    /// constant-voltage or constant-current phase.
    /// </summary>
    public const string DefaultModifier = "Any time";
    public const string DuringCV = "During CV";
    public const string DuringCC = "During CC";

    /// <summary>
    /// Lowercase unit words. TimeUnitsList below puts them in hours, minutes, seconds order.
    /// </summary>
    public const string Seconds = "seconds";
    public const string Hours = "hours";
    public const string Minutes = "minutes";
    /// <summary>
    /// These labels begin with the Greek capital delta, a non-ASCII character, so any file or
    /// comparison that handles them needs a Unicode encoding to round-trip the text.
    /// </summary>
    public const string DeltaT = "Δt";
    public const string DeltaI = "ΔI";
    public const string DeltaV = "ΔV";
    /// <summary>
    /// Both rate labels are absolute values with units per hour (A/h and V/h), not per second.
    /// </summary>
    public const string dIdt = "abs(dI/dt)";
    public const string dIdtUnits = "A/h";
    public const string dvdt = "abs(dV/dt)";
    public const string dvdtUnits = "V/h";
    /// <summary>
    /// Older condition names. LegacyLeftSideConditions uses these two where LeftSideConditions uses
    /// StepCapacity and PercentStepCapacity.
    /// </summary>
    public const string LegacyStepCapacity = "capacity";
    public const string LegacyPercentCapacity = "(%)capacity";
    public const string StepCapacity = "Step Capacity";
    public const string CumulativeCapacity = "Cumulative Capacity";
    public const string PercentStepCapacity = "(%) Step Capacity";
    public const string PercentCumulativeCapacity = "(%) Cumulative Capacity";
    /// <summary>
    /// These five labels appear only in LeftSideConditions, not in the legacy list.
    /// </summary>
    public const string ZeroEndCondition = "Zero (0)";
    public const string LastStepChargeCap = "Last Charge Step Cap.";
    public const string LastStepDischargeCap = "Last Discharge Step Cap.";
    public const string LastCycleChargeCap = "Last Cycle Charge Cap.";
    public const string LastCycleDischargeCap = "Last Cycle Discharge Cap.";

    /// <summary>
    /// Short variable tokens. Each Last... token pairs with the display label above it of the same
    /// name without "Variable" (LastStepChargeCap with "LStepCCap", and so on). StartCap has no
    /// matching label here.
    /// </summary>
    public const string StartCapVariable = "StartCap";
    public const string LastStepChargeCapVariable = "LStepCCap";
    public const string LastStepDischargeCapVariable = "LStepDCap";
    public const string LastCycleChargeCapVariable = "LCycleCCap";
    public const string LastCycleDischargeCapVariable = "LCycleDCap";
    /// <summary>
    /// Capacity change, paired with the "Ah/h" rate unit on the next line.
    /// </summary>
    public const string DeltaCapacity = "ΔQ";
    public const string DeltaCapacityUnits = "Ah/h";
    public const string PercentCapacityUnits = "%";
    public const string ReferenceVoltage = "ref voltage";
    public const string AbsV = "voltage";
    public const string AbsI = "abs(I)";
    /// <summary>
    /// The surrounding spaces are part of the value so it can be concatenated straight into display
    /// text. To, Or and And below work the same way.
    /// </summary>
    public const string Current = " A ";
    /// <summary>
    /// Voltage carries a leading space for display text, while VoltageUnit is the bare symbol that
    /// the condition-unit lists hold. MiliVoltage carries a leading space as well.
    /// </summary>
    public const string Voltage = " V";
    public const string VoltageUnit = "V";
    public const string MiliVoltage = " mV";
    public const string Time = "time";
    /// <summary>
    /// Time, hold time and step time are three separate left-side labels, each listed in both
    /// condition lists.
    /// </summary>
    public const string HoldTime = "hold time";
    public const string StepTime = "step time";

    /// <summary>
    /// Defaults are stored as strings, ready for text inputs, so numeric use needs a parse. For
    /// example, "0.01" becomes 0.01 only after Double.Parse or similar.
    /// </summary>
    public const string dIdtDefaultValue = "0.01";
    public const string dvdtDefaultValue = "0.01";
    public const string CapacityDefaultValue = "3";
    /// <summary>
    /// Unlike the string defaults around it, this is an int: it needs converting before use as
    /// text, but it can take part in arithmetic without parsing.
    /// </summary>
    public const int CumulativeCapacityDefaultValue = 40;
    public const string PercentCapacityDefaultValue = "50";
    public const string DeltaCapacityDefaultValue = "0.1";
    public const string TemperatureTargetDefault = "25";

    //Current units
    public const string CUA = "A";
    public const string CUMA = "mA";
    public const string CUUA = "uA";
    public const string CUAG = "A/g";
    public const string CUMAG = "mA/g";
    public const string CUUAG = "uA/g";
    public const string CUCXX = "C/xx";
    public const string CUXXC = "xx-C";
    /// <summary>
    /// Has the same value as CAPAH. The legacy unit list uses this constant and the current list
    /// uses CAPAH, so both lists contain "Ah".
    /// </summary>
    public const string CapacityUnits = "Ah";


    //Capactity Units

    public const string CAPAH = "Ah";
    public const string CAPMAH = "mAh";
    public const string CAPUAH = "uAh";
    public const string CAPAHG = "Ah/g";
    public const string CAPMAHG = "mAh/g";
    public const string CAPUAHG = "uAh/g";

    public const string To = " to ";
    /// <summary>
    /// Unlike To, Or and And, this word has no surrounding spaces.
    /// </summary>
    public const string When = "when";
    public const string Or = " or ";
    public const string And = " and ";

    /// <summary>
    /// Tooltip texts. A few longer ones below embed \r\n breaks.
    /// </summary>
    public const string AddConditionToolTipLabel = "Add new action";
    public const string EditConditionToolTipLabel = "Edit conditions";
    public const string DeleteConditionToolTipLabel = "Delete condition(s)";
    public const string AddProtocolToolTipLabel = "Create a new protocol control step";
    public const string ResetStepLimitsToolTipLabel = "Reset all step limits to selected step limits configuration";
    public const string DefaultConfigToolTipLabel = "Sets the values for the current configuration to default and saves the changes";
    public const string SaveConfigToolTipLabel = "Saves the changes made to the selected configuration";
    public const string CloseConfigToolTipLabel = "Loads the selected configuration into the selected protocol without saving any changes";
    public const string EditProtocolToolTipLabel = "Edit protocol controls";
    public const string DeleteProtocolToolTipLabel = "Delete protocol control(s)";

    /// <summary>
    /// The embedded \r\n is a Windows line break, so the tooltip shows as two lines.
    /// </summary>
    public const string SetTemperatureToolTipLabel = "Set Temperature is meant to be paired with VALTELIN IP-enabled thermal temperature controllors. " +
      "\r\nDuring the Set Temperature step, the cell will be in an Open Circuit Storage state until end step conditions are met.";

    /// <summary>
    /// Pairs of \r\n form blank lines, so the tooltip shows an intro paragraph followed by one
    /// paragraph per mode, each with a one-line caveat under it.
    /// </summary>
    public const string SetEISStepTypeTipLabel = "The EIS protocol step is intended to be used with Gamry EIS hardware. When running EIS tests, the configuration is often based on the cell being tested. For more information please see Appendix B of the GALRETIA Software Manual.\r\n" +
      "\r\n" +
      "Potentiostatic: The most used EIS test, when maintaining a constant voltage is crucial. This mode is ideal for studying the electrode processes and battery cell behavior at a fixed potential.\r\n" +
      "Not ideal for small cells.\r\n" +
      "\r\n" +
      "Galvanostatic: Employed when a constant current is required during EIS testing. This mode is particularly useful for examining the response of a battery cell to steady current flow.\r\n" +
      "Not ideal for large cells\r\n" +
      "\r\n" +
      "Hybrid: Combines the features of both Potentiostatic and Galvanostatic modes, allowing for more versatile and comprehensive EIS testing. This mode can adapt to changing conditions by switching between maintaining a constant voltage or current as needed.\r\n" +
      "Not ideal for highly non-linear systems.";

    public const string WatlowProductPageURL = "https://www.cellvendor.example/battery-technology-solutions/galretia/galretia-products/thermal-chambers/";

    public const string SaveToolTipLabel = "Save";
    public const string OpenToolTipLabel = "Open saved file";
    public const string UndoToolTipLabel = "Undo last action";
    public const string RedoToolTipLabel = "Redo previous undo";

    public const string LockToolTipLabel = "Lock or unlock editing capabilities";

    /// <summary>
    /// DegreesC uses the non-ASCII degree sign, with the same encoding concern as the delta labels.
    /// </summary>
    public const string Temperature = "temperature";
    public const string CellTemperature = "Cell Temperature";
    public const string TemperatureVariance = "Temperature Variance";
    public const string TemperatureHold = "Temperature Hold";
    public const string DegreesC = "°C";

    /// <summary>
    /// Each limit has a short label and a spelled-out one. Only the short labels go into
    /// LeftSideSafetyCondition.
    /// </summary>
    public const string MaxTemp = "Max Temp";
    public const string MaxTempSpelledOut = "Maximum Temperature";
    public const string MinTemp = "Min Temp";
    public const string MinTempSpelledOut = "Minimum Temperature";
    public const string MinCurrent = "Min Current";
    public const string MinCurrentSpelledOut = "Minimum Current";
    public const string MaxCurrent = "Max Current";
    public const string MaxCurrentSpelledOut = "Maximum Current";
    public const string MinVoltage = "Min Voltage";
    public const string MinVoltageSpelledOut = "Minimum Voltage";
    public const string MaxVoltage = "Max Voltage";
    public const string MaxVoltageSpelledOut = "Maximum Voltage";

    //defaults
    public const string DeltaTDefaultValue = "300";
    /// <summary>
    /// More string defaults for left-side conditions, such as DeltaT "300" and DeltaV "0.005". No
    /// unit is stored with these values.
    /// </summary>
    public const string DeltaIDefaultValue = "10";
    public const string DeltaVDefaultValue = "0.005";
    public const string StepTimeDefaultValue = "10";
    public const string HoldTimeDefaultValue = "15";
    public const string TemperatureDefaultValue = "50";
    public const string AbsIDefaultValue = "50";
    /// <summary>
    /// The legacy temperature-variance default is 0.1, while the current one on the next line is 1.
    /// </summary>
    public const string LegacyTemperatureVarianceDefaultValue = "0.1";
    public const string TemperatureVarianceDefaultValue = "1";
    public const string TemperatureHoldDefaultValue = "15";
    /// <summary>
    /// Typed as double, unlike the string defaults above: 4.2 for the charge voltage and 2.8 for
    /// discharge.
    /// </summary>
    public const double VDefaultValue = 4.2;
    public const double VDefaultDischargeValue = 2.8;

    //minimum and maximum values
    public static double OpenCurcuitStorageMinDefault = 0;
    /// <summary>
    /// Loop counts range from LoopMinDefault 0 to LoopMaxDefault 999. LoopMax further down (999999)
    /// is a separate, larger value.
    /// </summary>
    public static double LoopMinDefault = 0;

    /// <summary>
    /// All four current-driven step types share the same default of 1, and on the voltage lines
    /// below all four default to 4.2.
    /// </summary>
    public static double ConstantCurrentChargeAmpDefault = 1;
    public static double ConstantCurrentDischargeAmpDefault = 1;
    public static double CCCVChargeAmpDefault = 1;
    public static double CCCVDischargeAmpDefault = 1;

    public static double ConstantCurrentChargeVoltDefault = 4.2;
    public static double ConstantCurrentDischargeVoltDefault = 4.2;
    public static double CCCVChargeVoltDefault = 4.2;
    public static double CCCVDischargeVoltDefault = 4.2;

    /// <summary>
    /// Open-circuit storage has 0 as both its minimum and maximum default.
    /// </summary>
    public static double OpenCurcuitStorageMaxDefault = 0;
    public static double LoopMaxDefault = 999;


    /// <summary>
    /// These fields parse Settings.Default strings once, during class initialisation, using the
    /// current culture's number format. A null or non-numeric setting throws there, and the
    /// exception surfaces as a TypeInitializationException that leaves the whole class unusable for
    /// the rest of the application domain. Later setting changes do not reach these fields unless
    /// they are reassigned.
    /// </summary>
    public static double ConstantCurrentChargeAmpMinDefaultSettings = Double.Parse(Settings.Default.CCCMinCurrent);

    public static double ConstantCurrentDischargeAmpMinDefaultSettings = Double.Parse(Settings.Default.CCDMinCurrent);

    public static double CCCVChargeAmpMinDefaultSettings = Double.Parse(Settings.Default.CCCVCMinCurrent);

    public static double CCCVDischargeAmpMinDefaultSettings = Double.Parse(Settings.Default.CCCVDMinCurrent);


    /// <summary>
    /// Same one-time parse as above, for the minimum voltage of each step type.
    /// </summary>
    public static double ConstantCurrentChargeVoltMinDefaultSettings = Double.Parse(Settings.Default.CCCMinVoltage);

    public static double ConstantCurrentDischargeVoltMinDefaultSettings = Double.Parse(Settings.Default.CCDMinVoltage);

    public static double CCCVChargeVoltMinDefaultSettings = Double.Parse(Settings.Default.CCCVCMinVoltage);

    public static double CCCVDischargeVoltMinDefaultSettings = Double.Parse(Settings.Default.CCCVDMinVoltage);


    /// <summary>
    /// Same one-time parse, for the maximum current of each step type.
    /// </summary>
    public static double ConstantCurrentChargeAmpMaxDefaultSettings = Double.Parse(Settings.Default.CCCMaxCurrent);

    public static double ConstantCurrentDischargeAmpMaxDefaultSettings = Double.Parse(Settings.Default.CCDMaxCurrent);

    public static double CCCVChargeAmpMaxDefaultSettings = Double.Parse(Settings.Default.CCCVCMaxCurrent);

    public static double CCCVDischargeAmpMaxDefaultSettings = Double.Parse(Settings.Default.CCCVDMaxCurrent);


    /// <summary>
    /// Same one-time parse, for the maximum voltage of each step type.
    /// </summary>
    public static double ConstantCurrentChargeVoltMaxDefaultSettings = Double.Parse(Settings.Default.CCCMaxVoltage);

    public static double ConstantCurrentDischargeVoltMaxDefaultSettings = Double.Parse(Settings.Default.CCDMaxVoltage);

    public static double CCCVChargeVoltMaxDefaultSettings = Double.Parse(Settings.Default.CCCVCMaxVoltage);

    public static double CCCVDischargeVoltMaxDefaultSettings = Double.Parse(Settings.Default.CCCVDMaxVoltage);

    //System Limits defaults

    public static double SysLimitsVoltageMax20 = 5.2;
    /// <summary>
    /// System limits come in four groups suffixed 20, 2, 1 and 10. The current maximum in each
    /// group is the suffix plus 0.2 (20.2, 2.2, 1.2, 10.2), while voltage (0 to 5.2) and
    /// temperature (-150 to 500) are identical across groups.
    /// </summary>
    public static double SysLimitsVoltageMin20 = 0;
    public static double SysLimitsCurrentMax20 = 20.2;
    public static double SysLimitsCurrentMin20 = 0;
    public static double SysLimitsTempMax20 = 500;
    public static double SysLimitsTempMin20 = -150;

    public static double SysLimitsVoltageMax2 = 5.2;
    public static double SysLimitsVoltageMin2 = 0;
    public static double SysLimitsCurrentMax2 = 2.2;
    public static double SysLimitsCurrentMin2 = 0;
    public static double SysLimitsTempMax2 = 500;
    public static double SysLimitsTempMin2 = -150;

    public static double SysLimitsVoltageMax1 = 5.2;
    public static double SysLimitsVoltageMin1 = 0;
    public static double SysLimitsCurrentMax1 = 1.2;
    public static double SysLimitsCurrentMin1 = 0;
    public static double SysLimitsTempMax1 = 500;
    public static double SysLimitsTempMin1 = -150;

    public static double SysLimitsVoltageMax10 = 5.2;
    public static double SysLimitsVoltageMin10 = 0;
    public static double SysLimitsCurrentMax10 = 10.2;
    public static double SysLimitsCurrentMin10 = 0;
    public static double SysLimitsTempMax10 = 500;
    public static double SysLimitsTempMin10 = -150;

    //Global Limits defaults

    public static double GlobalLimitsOperationVoltageMax20 = 5.0;
    /// <summary>
    /// Each operating limit lies inside the system limit with the same suffix. Voltage maximum is
    /// 5.0 against 5.2, current maximum is the suffix plus 0.05 (for example 20.05 under 20.2), and
    /// temperature -50 to 80 sits within -150 to 500.
    /// </summary>
    public static double GlobalLimitsOperationVoltageMin20 = 0;
    public static double GlobalLimitsOperationCurrentMax20 = 20.05;
    public static double GlobalLimitsOperationCurrentMin20 = 0;
    public static double GlobalLimitsOperationTempMax20 = 80;
    public static double GlobalLimitsOperationTempMin20 = -50;

    public static double GlobalLimitsOperationVoltageMax2 = 5.0;
    public static double GlobalLimitsOperationVoltageMin2 = 0;
    public static double GlobalLimitsOperationCurrentMax2 = 2.05;
    public static double GlobalLimitsOperationCurrentMin2 = 0;
    public static double GlobalLimitsOperationTempMax2 = 80;
    public static double GlobalLimitsOperationTempMin2 = -50;

    public static double GlobalLimitsOperationVoltageMax1 = 5.0;
    public static double GlobalLimitsOperationVoltageMin1 = 0;
    public static double GlobalLimitsOperationCurrentMax1 = 1.05;
    public static double GlobalLimitsOperationCurrentMin1 = 0;
    public static double GlobalLimitsOperationTempMax1 = 80;
    public static double GlobalLimitsOperationTempMin1 = -50;

    public static double GlobalLimitsOperationVoltageMax10 = 5.0;
    public static double GlobalLimitsOperationVoltageMin10 = 0;
    public static double GlobalLimitsOperationCurrentMax10 = 10.05;
    public static double GlobalLimitsOperationCurrentMin10 = 0;
    public static double GlobalLimitsOperationTempMax10 = 80;
    public static double GlobalLimitsOperationTempMin10 = -50;

    /// <summary>
    /// Every group shares the same time range, 0 to 9999. No unit is stored with it.
    /// </summary>
    public static double GlobalLimitsOperationTimeMax20 = 9999;
    public static double GlobalLimitsOperationTimeMin20 = 0;

    public static double GlobalLimitsOperationTimeMax2 = 9999;
    public static double GlobalLimitsOperationTimeMin2 = 0;

    public static double GlobalLimitsOperationTimeMax1 = 9999;
    public static double GlobalLimitsOperationTimeMin1 = 0;

    public static double GlobalLimitsOperationTimeMax10 = 9999;
    public static double GlobalLimitsOperationTimeMin10 = 0;

    /// <summary>
    /// Capacity maximums differ by group: 300 for suffix 20, 150 for 10, and 50 for both 2 and 1.
    /// </summary>
    public static double GlobalLimitsOperationCapacityMax20 = 300;
    public static double GlobalLimitsOperationCapacityMin20 = 0;
    public static double GlobalLimitsOperationCapacityMax2 = 50;
    public static double GlobalLimitsOperationCapacityMin2 = 0;
    public static double GlobalLimitsOperationCapacityMax1 = 50;
    public static double GlobalLimitsOperationCapacityMin1 = 0;
    public static double GlobalLimitsOperationCapacityMax10 = 150;
    public static double GlobalLimitsOperationCapacityMin10 = 0;
    /// <summary>
    /// The bounds are asymmetric: 999999 above and -999 below. LoopMax uses the same 999999 but is
    /// a separate field.
    /// </summary>
    public static double OCVUnsetMaxVal = 999999;
    public static double OCVUnsetMinVal = -999;
    public static double LoopMax = 999999;

    /// <summary>
    /// The fifteen older left-side labels. The initialiser references only consts, so its position
    /// in the class does not matter. The List itself is shared and mutable, so an Add or Remove by
    /// any caller changes it for all readers.
    /// </summary>
    public static List<string> LegacyLeftSideConditions = new List<string>()
    {
      DeltaT, DeltaI, DeltaV, DeltaCapacity, LegacyStepCapacity, AbsI, StepTime, Time, HoldTime, Temperature, AbsV, dIdt, dvdt, LegacyPercentCapacity, ReferenceVoltage
    };

    /// <summary>
    /// Holds only the strict comparisons and equality, with no &lt;= or &gt;=.
    /// </summary>
    public static List<string> LegacyOperatorConditions = new List<string>()
    {
      ">", "<","="
    };

    /// <summary>
    /// Twenty-three unit strings. These hold exactly the same strings in the same order as
    /// RightSideConditionUnits, because CapacityUnits and CAPAH are both "Ah".
    /// </summary>
    public static List<string> LegacyRightSideConditionUnits = new List<string>()
    {
     Seconds, Hours, Minutes, CUA, CUMA, CUMAG, CUUA, CUAG, CUUAG, CUCXX, CUXXC, DegreesC, DeltaCapacityUnits, CapacityUnits, CAPMAH, CAPUAH, CAPAHG, CAPMAHG, CAPUAHG, PercentCapacityUnits, VoltageUnit, dIdtUnits, dvdtUnits
    };

    /// <summary>
    /// The current vocabulary of twenty-two labels. It adds cumulative and percent-cumulative
    /// capacity, the zero end condition and the four last-capacity labels to the legacy set.
    /// </summary>
    public static List<string> LeftSideConditions = new List<string>()
    {
      DeltaT, DeltaI, DeltaV, DeltaCapacity, StepCapacity, CumulativeCapacity, AbsI, StepTime, Time, HoldTime, Temperature, AbsV, dIdt, dvdt, PercentStepCapacity, PercentCumulativeCapacity, ReferenceVoltage, ZeroEndCondition, LastStepChargeCap, LastStepDischargeCap, LastCycleChargeCap, LastCycleDischargeCap
    };

    /// <summary>
    /// A separate List instance with the same contents as LegacyOperatorConditions, so editing one
    /// does not affect the other.
    /// </summary>
    public static List<string> OperatorConditions = new List<string>()
    {
      ">", "<","="
    };

    public static List<string> RightSideConditionUnits = new List<string>()
    {
     Seconds, Hours, Minutes, CUA, CUMA, CUMAG, CUUA, CUAG, CUUAG, CUCXX, CUXXC, DegreesC, DeltaCapacityUnits, CAPAH, CAPMAH, CAPUAH, CAPAHG, CAPMAHG, CAPUAHG, PercentCapacityUnits, VoltageUnit, dIdtUnits, dvdtUnits
    };

    /// <summary>
    /// Uses only the short forms of the six limit labels.
    /// </summary>
    public static List<string> LeftSideSafetyCondition = new List<string>()
    {
      MaxTemp, MinTemp, MaxCurrent, MinCurrent, MaxVoltage, MinVoltage
    };

    /// <summary>
    /// The order is A, mA, mA/g, uA, A/g, uA/g, which differs from the IUnits declaration order (A,
    /// mA, uA, A/g, mA/g, uA/g). Index 2 here is mA/g, while IUnits value 2 is uA.
    /// </summary>
    public static List<string> CurrentUnitsList = new List<string>()
    {
     CUA, CUMA, CUMAG, CUUA, CUAG, CUUAG, CUCXX, CUXXC
    };

    /// <summary>
    /// Begins with CapacityUnits, which has the same value as CAPAH.
    /// </summary>
    public static List<string> CapacityUnitsList = new List<string>()
    {
    CapacityUnits,CAPMAH,CAPUAH,CAPAHG,CAPMAHG,CAPUAHG
    };

    /// <summary>
    /// Hours, minutes, seconds matches the TUnits order (Hours 0, Mins 1, Secs 2), so position i
    /// corresponds to TUnits value i.
    /// </summary>
    public static List<string> TimeUnitsList = new List<string>()
    {
    Hours,Minutes,Seconds
    };

    /// <summary>
    /// Matches the VUnits order (Volts 0, mVolts 1). The second entry carries a leading space and
    /// the first does not.
    /// </summary>
    public static List<string> VoltageUnitsList = new List<string>()
    {
    VoltageUnit, MiliVoltage
    };

    /// <summary>
    /// All entries are lowercase, and "log", "lg" and "ln" are three separate entries.
    /// </summary>
    public static List<string> VariableFunctionStrings = new List<string>
    {
      "log", "lg", "ln", "exp", "cos", "sin", "tan", "sec", "csc", "cot"
    };

    /// <summary>
    /// Each extension includes its leading dot, the same form Path.GetExtension returns.
    /// OpenFilesFilter below matches only .pro2 and .pro1.
    /// </summary>
    public static readonly string PRO_File_Extension = ".pro";
    public static readonly string PRO1_File_Extension = ".pro1";
    public static readonly string PRO2_File_Extension = ".pro2";

    /// <summary>
    /// A .NET custom format: MM is month and mm is minute, and HH is the 24-hour clock.
    /// Fixed-width, zero-padded fields make the text sort in time order. The ':' is replaced by the
    /// culture's time separator unless the invariant culture is used.
    /// </summary>
    public static readonly string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Two members, numbered 0 and 1 in declaration order.
    /// </summary>
    public enum DCVoltage
    {
      vsEref,
      vsEoc
    };

    /// <summary>
    /// Each Description text equals the matching CU... constant. Reading it needs reflection over
    /// DescriptionAttribute, because ToString gives the member name, for example "Ag" and not
    /// "A/g".
    /// </summary>
    public enum IUnits
    {
      [Description("A")] A,
      [Description("mA")] mA,
      [Description("uA")] uA,
      [Description("A/g")] Ag,
      [Description("mA/g")] mAg,
      [Description("uA/g")] uAg,
      [Description("C/xx")] Cxx,
      [Description("xx-C")] xxC
    }

    /// <summary>
    /// Three members, numbered 0 to 2 in declaration order.
    /// </summary>
    public enum Speed
    {
      Fast,
      Normal,
      LowNoise
    }

    /// <summary>
    /// Members take implicit values in declaration order: Storage 0 up to VoltageRamp 11. Inserting
    /// a member before VoltageRamp would renumber everything after it, up to VoltageRamp.
    /// </summary>
    public enum StepType
    {
      Storage,
      Charge,
      Discharge,
      cccvCharge,
      cccvDischarge,
      Repeat,
      Increment,
      cccvChargeCurrent,
      cccvChargeHold,
      cccvDischargeCurrent,
      cccvDischargeHold,
      VoltageRamp,
      /// <summary>
      /// The explicit 14 leaves 12 and 13 unassigned. Members after it continue from 15, so
      /// SetTemperature is 19 and EIS is 20.
      /// </summary>
      Suspended = 14,
      ConstantPowerCH,
      ConstantResistanceCH,
      ConstantPowerDCH,
      ConstantResistanceDCH,
      SetTemperature,
      EIS,
      /// <summary>
      /// Set far from the others, so it cannot collide with any implicitly numbered member.
      /// </summary>
      NONE = 99
    }

    /// <summary>
    /// Last is an alias for the highest value (Secs, 2), so Enum.GetValues reports 2 twice. A unit
    /// added after Secs needs Last moved with it.
    /// </summary>
    public enum TUnits
    {
      Hours,
      Mins,
      Secs,
      Last = Secs
    }

    /// <summary>
    /// As in TUnits, Last aliases mVolts (1) and must move if another unit is appended.
    /// </summary>
    public enum VUnits
    {
      Volts,
      mVolts,
      Last = mVolts
    }

    /// <summary>
    /// Dialog filter text alternates description and pattern, separated by '|', with ';' between
    /// the patterns inside one entry. This string gives two entries: protocol files and all files.
    /// </summary>
    public static readonly string OpenFilesFilter = "Protocol files(*.pro2; *.pro1)| *.pro2; *.pro1; |All files|*.*";
    /// <summary>
    /// Two entries: CSV files first, then all files.
    /// </summary>
    public static readonly string CSVFilesFilter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";

    public static readonly string BrinoRixReleaseNotesURL = "https://www.cellvendor.example/wp-content/uploads/2023/03/galretia-protocol-release-notes.pdf";

  }
}
