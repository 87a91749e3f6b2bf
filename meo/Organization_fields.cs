/*
 * Holds an organization's name, OGRN and OKVED as plain public strings.
 */
namespace meo
{
    public class Organization_fields
    {
        public string Name;
        public string OGRN;
        public string OKVED;
    }
}
