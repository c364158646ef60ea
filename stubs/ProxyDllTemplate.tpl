// Stand-in for the host CAD program's proxy template: each call only prints its name and the substituted values.
using System ;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private const String Names = " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%" ;

		public void Draw () { Console.WriteLine ("Draw" + Names) ; }
		public void GetLogicalNames () { Console.WriteLine ("GetLogicalNames" + Names) ; }
		public void GetInputParameters () { Console.WriteLine ("GetInputParameters" + Names) ; }
		public void GetOutputParameters () { Console.WriteLine ("GetOutputParameters" + Names) ; }
	}
}
