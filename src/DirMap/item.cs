/*
 * Holds one entry's index, size, name, lower-cased extension and a rectangle, and sorts by size.
 */
using System;

namespace DirMap
{
	public class item : IComparable
	{
		public int _indice = 0;
		public long _size = 0;
		public string _name = "";
		public string _extension = ""; // Ne pas mettre directement dans le '_name' car cela perturberait le tri
		public bool _rectangle_displayed = false;
		public int _X = 0;
		public int _Y = 0;
		public int _L = 0;
		public int _H = 0;

		public item( int indice , long size , string name , string extension)
		{
			this._indice = indice;
			this._size = size;
			this._name = name;
			this._extension = extension.ToLower();
			this._rectangle_displayed = false;
		}

		public int CompareTo( Object obj )
		{
			// Negating the size comparison orders items largest first, so sorting gives descending
			// sizes; obj must be an item for the cast to succeed.
			return 0 - (this._size.CompareTo(((item)obj)._size))  ;
		}

	}



}
