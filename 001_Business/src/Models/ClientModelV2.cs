/*
 * Client with school, display and location names, a numeric id and a list of its connections.
 */
using System.ComponentModel;

namespace Business.Models
{
    public class ClientModelV2
    {
        public ClientModelV2()
        {
            // Starting with an empty list lets callers add connections to a new instance without a
            // null check.
            this.ClientConnections=new List <ClientConnectionV2> ();
        }   
        public string ?Username { get; set; }
        public string SchoolCode { get; set; }
        public string SchoolFullName { get; set; }
        public int ClientId { get; set; }
        public string ClientType { get; set; }
        public string DisplayName { get; set; }
        public string LocationName { get; set; } = "";
        public virtual List <ClientConnectionV2 > ClientConnections { get; set; }
        public string Version { get; set; }




    }
}
