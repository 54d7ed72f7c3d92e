// ------------------------------------------------------------------------------
//     это код создан с помощью инструмента.
//     Версия среды выполнения:4.0.30319.42000
//
//     Изменения в этом файле могут привести к неверному поведению и будут потеряны, если
//     код создан повторно.
// </auto-generated>
// ------------------------------------------------------------------------------

[assembly: global::Android.Runtime.ResourceDesignerAttribute("DordeNex.Resource", IsApplication=true)]

namespace DordeNex
{

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Android.Resource.Designer", "17.0.0.0")]
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{

		public Resource()
		{
		}
	}
}
