namespace Welvidor.RevitCommonUtils
{
    public partial class CAHUData
    {
        /// <summary>
        /// Gives the unit its body geometry: the native geometry model read from its XML form
        /// (a &lt;CGmModel&gt; element). A model read before is destroyed; if the XML cannot be
        /// read, the unit keeps it.
        /// </summary>
        public unsafe void readGmModel(string gmModelXml)
        {
            CGmModel* gmModel = NativeXml.Read<CGmModel>(gmModelXml);
            dispose();
            m_gmModel = gmModel;
        }
    }
}
