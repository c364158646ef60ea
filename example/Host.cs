// Stand-in for the host CAD program: loads the subassembly by name from its own folder and calls it.
using System ;
using System.IO ;
using System.Reflection ;

internal static class Host
{
	private static void Main ()
	{
		string folder = Path.GetDirectoryName (typeof (Host).Assembly.Location) ;
		Assembly assembly = Assembly.LoadFrom (Path.Combine (folder, "CH_DE_Kabel_einfach_V2020.dll")) ;
		Type type = assembly.GetType ("Subassembly.CH_DE_Kabel_einfach_V2020", true) ;
		Object subassembly = Activator.CreateInstance (type) ;
		foreach ( string name in new [] {"Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters"} )
			type.GetMethod (name).Invoke (subassembly, null) ;
	}
}
