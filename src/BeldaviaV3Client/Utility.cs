/*
 * Static helpers for identifiers: one turns every character that is not a letter or digit into an
 * underscore, the other returns the last backslash-separated segment of a catalog path.
 */
using System;

namespace Beldavia.DexterraAdapter.BeldaviaV3Client
{
	/// <summary>
	/// Summary description for Utility.
	/// </summary>
	public class Utility
	{
		public Utility()
		{
		}

		internal static string StripSpecialCharacters(string id)
		{
			string			replacedID		=	string.Empty;

			for(int i=0;i<id.Length;++i)
			{
				if(char.IsNumber(id[i]) || char.IsLetter(id[i]))
				{
					replacedID	+=	id[i];
				}
				else
				{
					replacedID	+=	"_";
				}
			}

			return replacedID;
		}

		internal static string GetCatalogItemID(string catalogPath)
		{
			string			catID			=	catalogPath;
			string[]		idStrings		=	catID.Split('\\');

			if (idStrings.Length > 0)
			{
				// For example, "Root\Sales\Q1" returns "Q1"; a path without backslashes comes back
				// whole.
				return idStrings[idStrings.Length-1];
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
