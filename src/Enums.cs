using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrinoRix;

namespace BrinoRix
{
	/// <summary>
	/// Declares no members and has no behaviour of its own.
	/// </summary>
	class Enums
	{
	}

	/// <summary>
	/// The charger the user logs in with. Its name is part of the configuration folders and the
	/// limits file names.
	/// </summary>
	public enum Charger
	{
		OneAmp,
		TwoAmp,
		TenAmp,
		TwentyAmp
	}

	/// <summary>
	/// What a FileUtils call reports beside its result.
	/// </summary>
	public enum FileActionState
	{
		SUCCESS,
		FILE_NOT_FOUND,
		ALREADY_EXISTS,
		NULL_OR_EMPTY_PATH,
		UNAUTHORIZED_ACCESS,
		UNKNOWN_EXCEPTION
	}

	/// <summary>
	/// A setting that always does a thing, never does it, or asks first.
	/// </summary>
	public enum NotificationFeatureState
	{
		Yes,
		No,
		Prompt
	}

	public enum AndOr
	{
		AND,
		OR
	}

	public enum ValidationState
	{
		Valid,
		OutsideGlobalLimits,
		OutsideStepLimits
	}

	/// <summary>
	/// Capacity units; the ones ending in g are per gram of active mass.
	/// </summary>
	public enum CUnits
	{
		Ah,
		mAh,
		uAh,
		Ahg,
		mAhg,
		uAhg
	}

	/// <summary>
	/// The Description texts are what the EIS type combo box lists.
	/// </summary>
	public enum EIS_TYPE
	{
		[Description("Potentiostatic")] Potentiostatic_EIS,
		[Description("Galvanostatic")] Galvanostatic_EIS,
		[Description("Hybrid")] Hybrid_EIS
	}

	/// <summary>
	/// Which set of limits a LimitData holds: the charger's system or global limits, or a step's.
	/// </summary>
	public enum LimitType
	{
		Global,
		System,
		Step,
		OCV,
		Cycle,
		Voltage,
		dVdT
	}

	/// <summary>
	/// Characters that the text file readers split on; cast to char where used.
	/// </summary>
	public enum Chars
	{
		LINE_FEED = 10,
		SPACE = 32
	}

	public static class GlobalAssociations
	{
		public const char lineFeed = '\n';
	}

	public delegate void NotifyParentDelegate();
}
