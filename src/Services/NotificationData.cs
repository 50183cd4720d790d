/*
 * Holds one notification's show flag, Id, title, message and Type, with Type defaulting to "info"
 * when not set.
 */
namespace ME_Game_Servers_Blocker.Services
{
    public class NotificationData
    {
        public bool Show { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Type { get; set; } = "info";
    }
}
