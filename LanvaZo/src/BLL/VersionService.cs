/*
 * Uses the presence of the isostore:/Lannolin.sdf database as a version marker.
 * IsNeedUpdateVersion returns true only when the database does not exist. UpdateVersion creates it
 * and inserts one LannolinVersion row with AppVersion 1.1. Both methods check existence
 * themselves, so UpdateVersion does nothing when the database is already present.
 */
using LanvaZo.Model;

namespace LanvaZo.BLL
{
    public class VersionService
    {
        public static bool IsNeedUpdateVersion()
        {
            const string isoDbConnectionString = @"Data Source=isostore:/Lannolin.sdf";
            using (var ctxI = new LannolinDataContext(isoDbConnectionString))
            {
                if (!ctxI.DatabaseExists())
                    return true;
            }

            return false;
        }

        public static void UpdateVersion()
        {
            const string isoDbConnectionString = @"Data Source=isostore:/Lannolin.sdf";
            using (var ctxI = new LannolinDataContext(isoDbConnectionString))
            {
                if (!ctxI.DatabaseExists())
                {
                    ctxI.CreateDatabase();
                    ctxI.LannolinVersion.InsertOnSubmit(new LannolinVersion()
                    {
                        AppVersion = "1.1",
                        AppComment = "老版本7.0升级到7.1的版本"
                    });
                    ctxI.SubmitChanges();
                }
            }
        }
    }
}
