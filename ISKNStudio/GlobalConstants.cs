/*
 * Holds caption strings that the progress actions share for protocol captions and dialog titles,
 * plus a file extension and a buffer size.
 */
using System;

namespace RALRARIX.ISKNStudio
{
    /// <summary>
    /// globální konstanty
    /// </summary>
    public class GlobalConstants
    {
        public const String DocumentCheckCaption = "Kontrola dokumentu ISKN";
        public const String DocumentExportCaption = "Import dat z dokumentu ISKN";
		public const String FeatureFactoryCaption = "Vektorizace";
        public const String MultiCheckCaption = "Kontrola dokumentů ISKN";
        public const String MultiExportCaption = "Import dat z dokumentů ISKN";
        /// <summary>
        /// Same text as FeatureFactoryCaption.
        /// </summary>
        public const String MultiVectorsCaption = "Vektorizace";
        public const String FormatCaption = "Formátování geodatabáze";
        public const String MultiFormatCaption = "Formátování geodatabází";
        public const String DocumentDeanonymCaption = "Deanonymizace dat dokumentu ISKN";

        /// <summary>
        /// Given without a leading dot.
        /// </summary>
        public const String LinesFileExt = "lns";

		public const Int64 ViewBufferSize = 0xffffff;
    }
}
