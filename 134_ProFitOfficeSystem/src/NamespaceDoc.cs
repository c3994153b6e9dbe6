/*
 * Makes internals visible to the test assembly and declares an empty public class.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ProFit.OfficeSystem.Test")]
namespace ProFit.OfficeSystem
{
	public class NamespaceDoc
	{
	}
}
