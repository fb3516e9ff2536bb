/*
 * Reads and writes the application's preferences as named values under a per-application key in
 * the local-machine registry, through the GalleBex Registry wrapper. Each preference has a getter
 * and a setter overload with the same name. Getters read the raw string or integer and map empty
 * or unrecognised values to a fixed default. Setters store booleans as the strings "true"/"false"
 * and coerce unit and font names into a known set. Color setters write the index unchecked and
 * rely on the getters to range-check it on read. Every access opens and closes the key itself, so
 * no handle is kept between calls.
 */
using System;
using GalleBex;

namespace DirMap
{
	public class Settings
	{
		/// <summary>
		/// Stored spellings of booleans; getters compare them case-sensitively, so any other
		/// spelling reads as false.
		/// </summary>
		private static string _true_ = "true";
		private static string _false_ = "false";
		/// <summary>
		/// Registry value names, one per preference; renaming one leaves values already stored
		/// under the old name unread.
		/// </summary>
		private static string _DefaultLocation_="DefaultLocation";
		private static string _ShowFilesInCards_ = "ShowFilesInCards";
		private static string _ShowFilesInROM_ = "ShowFilesInROM";
		private static string _Unit_="Unit";
		private static string _Font_="Font";
		private static string _Cushion_="Cushion";
		private static string _Color_Selected_="Color_Selected";
		private static string _Color_Folder_="Color_Folder";
		private static string _Color_Application_="Color_Application";
		private static string _Color_Image_="Color_Image";
		private static string _Color_Archive_="Color_Archive";
		private static string _Color_Office_="Color_Office";
		private static string _Color_Multimedia_="Color_Multimedia";
		private static string _Color_Other_="Color_Other";
		public Settings(string ApplicationName)
		{
			// The key path is built once; for example, ApplicationName "DirMap" gives
			// \SOFTWARE\DirMap\Settings.
			this.registry_key="\\SOFTWARE\\"+ApplicationName+"\\Settings";
		}
		private string registry_key;
		public string DefaultLocation()
		{
			
			string t = GetStringParameter(_DefaultLocation_);
			// An empty result covers both a key that can't be opened and an empty stored value.
			if (t=="")
			{
				return @"\My Documents\";
			}
			else
			{
				// Guarantees a trailing backslash so callers can append names directly, e.g. a
				// stored "\Storage Card" is returned as "\Storage Card\".
				if (!t.EndsWith("\\"))
				{
					t=t+"\\";
				}
				return t;
			}
		}

		public void DefaultLocation(string v)
		{
			// Stored as given; the trailing backslash is added on read, not here.
			SetParameter(_DefaultLocation_, v);
		}

		public bool ShowFilesInCards()
		{
			string v = this.GetStringParameter(_ShowFilesInCards_);
			// Off unless exactly "true" is stored.
			if (v=="")
			{
				return false;
			}
			else if (v==_true_)
			{
				return true;
			}
			else if (v==_false_)
			{
				return false;
			}
			else // unknown string
			{
				return false;
			}
		}

		public void ShowFilesInCards(bool v)
		{
			if (v)
			{
				this.SetParameter(_ShowFilesInCards_, _true_);
			}
			else
			{
				this.SetParameter(_ShowFilesInCards_, _false_);
			}
		}

		public bool ShowFilesInROM()
		{
			string v = this.GetStringParameter(_ShowFilesInROM_);
			if (v=="")
			{
				return false;
			}
			else if (v==_true_)
			{
				return true;
			}
			else if (v==_false_)
			{
				return false;
			}
			else // unknown string
			{
				return false;
			}
		}

		public void ShowFilesInROM(bool v)
		{
			if (v)
			{
				this.SetParameter(_ShowFilesInROM_, _true_);
			}
			else
			{
				this.SetParameter(_ShowFilesInROM_, _false_);
			}
		}


		public string Unit()
		{
			// Only four unit names are accepted; anything else, including an empty value, reads as
			// "Auto".
			string t = GetStringParameter(_Unit_);
			if (t=="")
			{
				return "Auto";
			}
			else
			{
				if (t=="Bytes")
				{
					return t;
				}
				else if (t=="KBytes")
				{
					return t;
				}

				else if (t=="MBytes")
				{
					return t;
				}

				else if (t=="Auto")
				{
					return t;
				}
				else
				{
					return "Auto";
				}
			}
		}

		public void Unit(string v)
		{
			// Unknown names are stored as "Auto", so this setter never writes a value the getter
			// would reject.
			if (v=="Bytes")
			{
				SetParameter(_Unit_,v);
			}
			else if (v=="KBytes")
			{
				SetParameter(_Unit_,v);
			}
			else if (v=="MBytes")
			{
				SetParameter(_Unit_,v);
			}
			else if (v=="Auto")
			{
				SetParameter(_Unit_,v);
			}
			else
			{
				SetParameter(_Unit_,("Auto"));
			}

		}

		public string Font()
		{
			// Same pattern as Unit, with "Medium" as the fallback.
			string t = GetStringParameter(_Font_);
			if (t=="")
			{
				return "Medium";
			}
			else
			{
				if (t=="Small")
				{
					return t;
				}
				else if (t=="Medium")
				{
					return t;
				}
				else if (t=="Large")
				{
					return t;
				}
				else
				{
					return "Medium";
				}
			}
		}

		public void Font(string v)
		{
			if (v=="Small")
			{
				SetParameter(_Font_,v);
			}
			else if (v=="Medium")
			{
				SetParameter(_Font_,v);
			}
			else if (v=="Large")
			{
				SetParameter(_Font_,v);
			}
			else
			{
				SetParameter(_Font_,("Medium"));
			}

		}

		public bool Cushion()
		{
			// Off unless exactly "true" is stored.
			string v = this.GetStringParameter(_Cushion_);
			if (v=="")
			{
				return false;
			}
			else if (v==_true_)
			{
				return true;
			}
			else if (v==_false_)
			{
				return false;
			}
			else // unknown string
			{
				return false;
			}
		}

		public void Cushion(bool v)
		{
			if (v)
			{
				this.SetParameter(_Cushion_, _true_);
			}
			else
			{
				this.SetParameter(_Cushion_, _false_);
			}
		}

		public int ColorSelected()
		{
			// GetIntParameter yields -1 when the key can't be opened, which is below zero and so
			// selects the default.
			int v = GetIntParameter(_Color_Selected_);
			// The index must fall within AvailableColors.m_lColor; an out-of-range stored value is
			// replaced by the default on every read, not rewritten.
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				// Fallback index into the color table; each color getter below follows this
				// pattern with its own default.
				return 22; // DarkViolet
			}
			else
			{
				return v;
			}
		}

		public void ColorSelected(int index)
		{
			// No range check here; ColorSelected() corrects a bad index when it is read.
			SetParameter(_Color_Selected_, index);
		}

		public int ColorFolder()
		{
			int v = GetIntParameter(_Color_Folder_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 8; // Yellow
			}
			else
			{
				return v;
			}
		}

		public void ColorFolder(int index)
		{
			SetParameter(_Color_Folder_, index);
		}

		public int ColorApplication()
		{
			int v = GetIntParameter(_Color_Application_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 16; // Red
			}
			else
			{
				return v;
			}
		}

		public void ColorApplication(int index)
		{
			SetParameter(_Color_Application_, index);
		}
		
		public int ColorImage()
		{
			int v = GetIntParameter(_Color_Image_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 7; // Tan
			}
			else
			{
				return v;
			}
		}

		public void ColorImage(int index)
		{
			SetParameter(_Color_Image_, index);
		}
		
		public int ColorArchive()
		{
			int v = GetIntParameter(_Color_Archive_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 6; // Purle
			}
			else
			{
				return v;
			}
		}

		public void ColorArchive(int index)
		{
			SetParameter(_Color_Archive_, index);
		}

		public int ColorOffice()
		{
			int v = GetIntParameter(_Color_Office_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 25; // Gray
			}
			else
			{
				return v;
			}
		}

		public void ColorOffice(int index)
		{
			SetParameter(_Color_Office_, index);
		}

		public int ColorMultimedia()
		{
			int v = GetIntParameter(_Color_Multimedia_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 23; // Moccasin
			}
			else
			{
				return v;
			}
		}

		public void ColorMultimedia(int index)
		{
			SetParameter(_Color_Multimedia_, index);
		}

		public int ColorOther()
		{
			int v = GetIntParameter(_Color_Other_);
			if ((v<0) || (v>=AvailableColors.m_lColor.Length))
			{
				return 38; // White
			}
			else
			{
				return v;
			}
		}

		public void ColorOther(int index)
		{
			SetParameter(_Color_Other_, index);
		}

		/// <summary>
		/// parameter_name is supposed to exist, but this is not mandatory
		/// </summary>
		/// <remarks>
		/// if parameter_name does not exists, don't warn anyone !
		/// </remarks>
		private void SetParameter(string pn, string pv)
		{
			uint hk;

			// A zero handle means the key could not be opened, so it is created before writing.
			hk=Registry.OpenKey(Registry.RootKey.LocalMachine,registry_key);
			if (hk==0)
			{
				hk=Registry.CreateKey(Registry.RootKey.LocalMachine,registry_key);
			}
			Registry.WriteString(hk,pn,pv);
			// The handle is closed after every write; nothing is cached between calls.
			Registry.CloseKey(hk);
		}

		private void SetParameter(string pn, int pv)
		{
			uint hk;

			// Same open-or-create sequence as the string overload, but writes an integer value.
			hk=Registry.OpenKey(Registry.RootKey.LocalMachine,registry_key);
			if (hk==0)
			{
				hk=Registry.CreateKey(Registry.RootKey.LocalMachine,registry_key);
			}
			Registry.WriteInt(hk,pn,pv);
			Registry.CloseKey(hk);
		}

		private string GetStringParameter(string pn)
		{
			uint hk;

			hk=Registry.OpenKey(Registry.RootKey.LocalMachine,registry_key);
			if (hk==0)
			{
				// Returns an empty string when the key can't be opened, which the getters treat as
				// unset.
				return "";
			}
			string pv = Registry.ReadString(hk,pn);
			Registry.CloseKey(hk);
			return pv;
		}

		private int GetIntParameter(string pn)
		{
			uint hk;

			hk=Registry.OpenKey(Registry.RootKey.LocalMachine,registry_key);
			if (hk==0)
			{
				// -1 on failure is outside any valid index, so the color getters fall back to
				// their defaults.
				return -1;
			}
			int pv = Registry.ReadInt(hk,pn);
			Registry.CloseKey(hk);
			return pv;
		}
	}
}
