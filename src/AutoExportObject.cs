/*
 * Holds a named, typed export node that can point to a parent node, forming a chain up to a root
 * whose parent is null.
 */
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.CommonLib;

namespace DalleRex.Export
{
	public class AutoExportObject
	{
		public string				Name						=	"";
		/// <summary>
		/// Fixed at construction; the two-argument constructor leaves it null, marking a top-level
		/// object.
		/// </summary>
		public readonly AutoExportObject		Parent					=	null;
		public readonly ObjectType	ObjectType				=	 ObjectType.None;
		public AutoExportObject(string strName, ObjectType eObjectType, AutoExportObject objParent)
		{
			Name					=	strName;
			ObjectType				=	eObjectType;
			Parent					=	objParent;
		}
		public AutoExportObject(string strName, ObjectType eObjectType)	: this(strName, eObjectType, null)
		{
		}
	}
}
