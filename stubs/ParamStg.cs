// Stand-in for the host library's ParamStg: named whole numbers over a state storage.
using System;
using System.Globalization;

namespace Lornevia.CommonAndInterfaces.Utility
{
	public class ParamStg
	{
		Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage2 storage;

		public ParamStg(object context)
		{
			storage = (Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage2) context;
		}

		public int GetLongValue(string name, int defaultValue)
		{
			string value = storage.GetValue(name);
			return null == value ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
		}

		public void SetLongValue(string name, int value)
		{
			storage.SetValue(name, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
