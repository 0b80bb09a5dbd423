/*
 * Orders Assembly objects for sorting: nulls come first, then the simple name, version, key pair
 * and code base are compared in turn, and the first difference decides.
 */
using System;
using System.Collections;
using System.Reflection;

internal sealed class AssemblyComparer : IComparer {
	public AssemblyComparer(){
}
		public int Compare(object x, object y){
			if( x == null)
			{
				if( y != null)
					return -1;
				return 0;
			}
			else if( y == null)
			{
				return 1;
			}
			else if( object.ReferenceEquals(x, y ) )
			{
				return 0;
			}

Assembly xAssembly = x as Assembly;
Assembly yAssembly = y as Assembly;
AssemblyName xName = xAssembly.GetName();
AssemblyName yName = yAssembly.GetName();
			
int result = xName.Name.CompareTo( yName.Name);
			if( result != 0)
				return result;

			result = xName.Version.CompareTo(yName.Version);

			if( result != 0)
				return result;

			// An assembly without a key pair sorts before one with a key pair; if both have one or
			// both lack one, the code base decides.
			if( xName.KeyPair == null && yName.KeyPair != null)
				return -1;
			if( xName.KeyPair != null && yName.KeyPair == null)
			{
				return 1;
			}

			string xCodeBase = xName.CodeBase;
			string yCodeBase = yName.CodeBase;
			// A missing code base sorts first, and two missing ones count as equal.
			if( xCodeBase == null)
			{
				if( yCodeBase != null)
				{
					return -1;
				}
				return 0;
			}
			else if( yCodeBase == null)
			{
				return 1;
			}
		return xCodeBase.CompareTo(yCodeBase);
		}

}
