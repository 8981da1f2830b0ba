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
}
