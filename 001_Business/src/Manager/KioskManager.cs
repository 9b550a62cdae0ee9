/*
 * Thin pass-through layer: each public method hands its arguments unchanged to the
 * KioskRepositoryDapper method of the same name and returns its result, with no checks or caching
 * added.
 */
using Business.Models;
using Business.Repository;

namespace Business.Manager
{
    public  class KioskManager
    {
        private KioskRepositoryDapper kioskDapperRepository;

        public KioskManager()
        {
            // Each manager builds its own repository in the constructor; nothing is shared or
            // injected, so swapping the repository means changing this line.
            kioskDapperRepository = new KioskRepositoryDapper();
        }

        public void AnnouncementIsForverded(int clientId, Guid guidId)
        {
            kioskDapperRepository.AnnouncementIsForverded(clientId, guidId);
        }

        public void AnnouncementIsSuccess(int clientId, Guid guidId)
        {
            kioskDapperRepository.AnnouncementIsSuccess (clientId, guidId);
        }

        public ICollection<ReceivedAnnouncementClient> AnnouncementList(int clientId,DateTime startDate,DateTime endDate)
        {
                return kioskDapperRepository.AnnouncementList(clientId, startDate, endDate);
        }

        public IEnumerable<ReceivedAnnouncement> NoAnnouncementResponseListByUsername(string username,int lastMinute)
        {
        
            return kioskDapperRepository.NoAnnouncementResponseListByUsername (username, lastMinute);
        }
    }
}
