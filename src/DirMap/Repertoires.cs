using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace DirMap
{
	/// <summary>
	/// Flat list of folder nodes; each node stores the list index of its parent, so an index is the
	/// node's identity and nodes are never removed.
	/// </summary>
	public class Repertoires
	{
		ArrayList lR;
		const int FILE_ATTRIBUTE_INROM = 0x00000040;        
		[DllImport("coredll", SetLastError=true)]
		private static extern UInt32 GetFileAttributes(string lpFileName);

		public Repertoires()
		{
			lR = new ArrayList();
		}

		/// <summary>
		/// Builds the chain from root down to the deepest existing folder of the path and returns
		/// that folder's index. "\My Documents\Foo\" splits into "", "My Documents", "Foo", "", so
		/// the loop visits 1 and 2 only.
		/// </summary>
		public int SetInitialPath(string initial_path)
		{
			// we split 
			
			char[] k={'\\'};// kind of split = '\'
			string[] t=initial_path.Split(k); // split

			// we count them
			
			int n = t.Length ;
			int ind = -1;

			// we create the root node "\"
			
			Repertoire rep = new Repertoire(ind,"\\");

			if (n>1)
			{
				rep.SetContainsInitial();
			}

			ind = lR.Add(rep);
			
			// we remove last "" element  in a c:\\toto\\ like path
			
			int max = n;
			if (initial_path.EndsWith("\\"))
			{
				max--;
			}

			// Each node but the last gets state 1, so SubDirs later reuses the one child already
			// created instead of adding a duplicate.
			for(int i=1;i<max;i++)
			{ 
				string ss = t[i];
				// The parent path already ends with a backslash, so the bare name is appended.
				if (!Directory.Exists(this.ComputeFullPath(ind)+ss))
				{
					break; // very important ! not to create a new node for non existing directory
				}
				ss=ss+"\\";
				rep = new Repertoire(ind,ss);
				if (i<(max-1))
				{
					rep.SetContainsInitial();
				}
				ind = lR.Add(rep);
			}

			// we return initial node = last direcory

			return ind;
		}

		public string Dump()
		{
			string res="";
			int n = lR.Count;

			for(int i=0;i<n;i++)
			{
				Repertoire one = (Repertoire) lR[i];
				res = res + "i=" + i;
				res = res + " p=" + one._pere;
				res = res + " n="+ one._short_name;
				res+="\r\n";
			}
			return res;
		}

		public bool IsRoot(int indice)
		{
			Repertoire rep = (Repertoire)lR[indice];
			if (rep.IsRoot())
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// Only direct children of root (parent index 0) are checked, which is where memory cards
		/// are mounted.
		/// </summary>
		public bool IsRootTemporary(int indice)
		{
			Repertoire rep = (Repertoire)lR[indice];
			if (rep._pere!=0)
			{
				return false; // not direct child of root 
			}
			return this.IsTemporary(indice);
		}

		/// <summary>
		/// Result is cached in _temporary; deeper folders inherit the flag of their ancestor under
		/// root, so the attribute is read only once per top-level folder.
		/// </summary>
		public bool IsTemporary(int indice)
		{
			Repertoire rep = (Repertoire)lR[indice];
			
			if (rep._temporary==-1)
			{
				int k = rep._pere;
				if (k<0)
				{
					rep._temporary=0; // we are  root -1
				}
				else if (k==0)
				{
					// we are first subtree  \
					
					string t = ComputeFullPath(indice);
					// we need to remove last \
					t=t.Remove(t.Length-1,1);
					// The attribute is read without the trailing backslash that every stored name
					// carries.
					FileInfo fi = new FileInfo(t);
					if((fi.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
					{
						rep._temporary = 1;
					}
					else
					{
						rep._temporary=0;
					}
				}
				else // we need to find it from root
				{
					if (IsTemporary(k))
					{
						rep._temporary=1;
					}
					else
					{
						rep._temporary=0;
					}
				}
			}
			if (rep._temporary==1)
			{
				return true;
			}
			return false;
		}

		public int GoUp(int indice)
		{
			Repertoire rep = (Repertoire)lR[indice];
			
			return rep._pere;
   
		}

		/// <summary>
		/// Concatenates short names up to root; each one ends with a backslash, so the result also
		/// does, e.g. "\" + "My Documents\" = "\My Documents\".
		/// </summary>
		public string ComputeFullPath(int indice)
		{
			// full path is recursive !
			
			Repertoire rep = (Repertoire)lR[indice];
			if (rep.IsRoot())
			{
				return rep._short_name;
			}
			else
			{
				return ComputeFullPath(rep._pere)+rep._short_name;
			}
		}

		public string ComputeShortName(int indice)
		{
			Repertoire rep = (Repertoire)lR[indice];
			return rep._short_name;
		}

		public bool DirectoryExists(int indice)
		{
			string t = ComputeFullPath(indice);
			if (t.EndsWith("\\"))
			{
				return Directory.Exists(t.Substring(0,t.Length-1));
			}
			else
			{
				return Directory.Exists(t);
			}
		}

		/// <summary>
		/// Returns child indices. State 2 means all children are already in the list. State 1 means
		/// exactly one child exists from SetInitialPath; it is matched by name so it is not added
		/// twice.
		/// </summary>
		public ArrayList SubDirs(int indice)
		{
			ArrayList AL = new ArrayList();

			Repertoire rep = (Repertoire)lR[indice];

			if (rep._subdirs_scanned==2)
			{
				// all children are already included

				for(int i=0; i<lR.Count; i++)
				{
					Repertoire one = (Repertoire)lR[i];
					if (one._pere==indice)
					{
						AL.Add(i);                      
					}
				}
			}
			else
			{
				string special="";
				int found = -1;

				if (rep._subdirs_scanned == 1)
				{
					for(int i=0; i<lR.Count; i++)

					
					{
						Repertoire one = (Repertoire)lR[i];
						if (one._pere==indice)
						{
							// Strips the trailing backslash so the name compares equal to
							// DirectoryInfo.Name, in any case, as the device's file system does.
							special=one._short_name.Substring(0,one._short_name.LastIndexOf("\\"));
							found = i;
							break;
						}
					}
				}



				string t = ComputeFullPath(indice);
				DirectoryInfo di = new DirectoryInfo(t);
				DirectoryInfo[] subdi = di.GetDirectories();
				foreach(DirectoryInfo dii in subdi)
				{

					if ((found>=0) && (String.Compare(dii.Name,special,true)==0))
					{
						AL.Add(found);
					}
					else
					{
						Repertoire child = new Repertoire(indice,dii.Name);
						int ii = lR.Add(child);
						AL.Add(ii);
					}
				}
				rep._subdirs_scanned=2;
			}				
			return AL;
		}

		/// <summary>
		/// Recursive total in bytes of all files below the folder. The cached value is reused only
		/// if it was computed with the same ROM choice; otherwise the whole subtree is summed
		/// again.
		/// </summary>
		public long DirSize(int indice, bool ROM)
		{
			Repertoire rep = (Repertoire)lR[indice];
			if (rep._size_computed && (rep._ROM==ROM))
			{
				return rep._size;
			}
			rep._size =0;

			ArrayList AL = SubDirs(indice);
			foreach(int ii in AL)
			{
				rep._size +=DirSize(ii,ROM);
			}

			// then all files, including temporary (since all files are included)

			string t = ComputeFullPath(indice);
			DirectoryInfo di = new DirectoryInfo(t);
			FileInfo[] fi = di.GetFiles();
			foreach(FileInfo one in fi)
			{
				
				// Without ROM, files whose attribute has the in-ROM bit set are skipped.
				if ((ROM) || ((GetFileAttributes(one.FullName) & FILE_ATTRIBUTE_INROM) <= 0))
				{
					rep._size+=one.Length;
				}

			}
			rep._size_computed=true;
			rep._ROM=ROM;
			return rep._size;
		}
	}

	public class Repertoire
	{

		public int _pere; // indice du pere
		public int _temporary; // -1 if not computed, 0 if no, 1 if yes
		public bool _size_computed;
		public bool _ROM;
		public long _size;
		public string _short_name;
		/// <summary>
		/// State 1 is set only by SetContainsInitial.
		/// </summary>
		public int _subdirs_scanned; // 0 : not done, 1 : done without >> 2 : done with >>
		
	
		/// <summary>
		/// Every stored name ends with a backslash, which ComputeFullPath relies on.
		/// </summary>
		public Repertoire(int pere, string short_name)
		{
			// we ensure short_name ends with a \

			_pere = pere;

			if (short_name.EndsWith("\\"))
			{
				_short_name = short_name;
			}
			else
			{
				_short_name = short_name + "\\";
			}
			_temporary=-1; // still not computed
			_size_computed = false; 
			_subdirs_scanned = 0; // no subdirs yet
		}

		public bool IsRoot()
		{
			if (_pere==-1)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public void SetContainsInitial()
		{
			_subdirs_scanned = 1;
		}
	}
}
