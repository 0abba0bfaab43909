using System.Collections.Generic;

namespace ZaldaRex
{
	/// <summary>
	/// The remote files one Orb query found.
	/// </summary>
	public class OrbItems : List<OrbFileItem>
	{
	}
}
