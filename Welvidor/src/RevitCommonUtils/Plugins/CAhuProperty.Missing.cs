/*
 * Gives CAhuProperty an empty constructor and one that stores its id, description, value and unit
 * from four strings as given.
 */
namespace Welvidor.RevitCommonUtils.Plugins
{
    public partial class CAhuProperty
    {
        /// <summary>
        /// For the XML serializer.
        /// </summary>
        public CAhuProperty()
        {
        }

        public CAhuProperty(string id, string d, string v, string u)
        {
            m_id = id;
            m_description = d;
            m_value = v;
            m_unit = u;
        }
    }
}
