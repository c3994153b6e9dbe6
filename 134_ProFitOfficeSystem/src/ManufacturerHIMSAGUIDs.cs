/*
 * Holds the fixed document-type GUIDs of the twelve fitting manufacturers that ManufacturerInfos
 * builds its entries from. GetByDocumentType_HIMSA_GUID and
 * SetProFitManufacturerInfoByManufacturerGUID find an entry by matching one of these values.
 */
using System;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The fields are readonly, so these values cannot be reassigned at run time.
	/// </summary>
	public static class ManufacturerHIMSAGUIDs
	{
		public static readonly Guid ZenrovioFitting = new Guid("{6A1E8927-5EB7-4829-A78B-E9447839C3F0}");
		public static readonly Guid TaldaVanFitting = new Guid("{58F451BC-90B4-418C-ADCA-F0DC38932D27}");
		public static readonly Guid BrarilioFitting = new Guid("{CF061CB4-C048-452C-8E20-706B9279373B}");
		/// <summary>
		/// Guid parsing ignores hex case and braces, so the lower-case digits here still compare
		/// equal by value.
		/// </summary>
		public static readonly Guid PrinovanGroupFitting = new Guid("{F8A7BB96-60D4-4d69-BFB0-D52CAA1BFFEB}");
		public static readonly Guid KINDFitting = new Guid("{3C40CBF6-A1F2-4868-BA1E-FBDED5DCDF92}");
		public static readonly Guid MivenixFitting = new Guid("{C592EE11-AB99-4630-8A97-0C230BBFC9AD}");
		public static readonly Guid TelririaFitting = new Guid("{711059A1-84F9-4F09-A7FA-331821C7DFF9}");
		public static readonly Guid SyleVoFitting = new Guid("{CF973027-AF5F-4334-B57F-DD27027D5068}");
		public static readonly Guid NorsatoFitting = new Guid("{96FD17A1-5154-4A5C-ACD5-976402011008}");
        public static readonly Guid GallaVikFitting = new Guid("{93FCBF33-86A0-4F9B-BD02-4DB053FBC9EA}");
        public static readonly Guid TorrefenFitting = new Guid("{171801F5-407B-4BCF-BE31-A0F6B105BD9D}");
        public static readonly Guid DraveniaFitting = new Guid("{096641E3-310C-4A2C-8237-803576C9AF41}");
    }
}
