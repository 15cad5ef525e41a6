/*
 * Plain data holder for one citation entry: four string properties with no logic, defaults or
 * validation, each null until assigned.
 */
namespace Telbeno.Zalsatia.ClientProxy
{
    public class LsaCitation
    {
        public string Cite
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string DocumentId
        {
            get;
            set;
        }
        public string ImageUrl
        {
            get;
            set;
        }
    }
}
