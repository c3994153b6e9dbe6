namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary/>
	// This class is used only for the NDoc CHM file builder to be able
	// to document the NH3Compatability namespace.
	public class NamespaceDoc
	{
	}
}
