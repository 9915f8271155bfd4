/*
 * A plain holder of public fields describing one rider in an online race: identity, status,
 * appearance, career level, distance, FTP, gender and age.
 */
namespace Sydenor.Backend.OnlineRace
{
    public class OnlineRaceRiderData
    {
        public int UserId;
        public string Name;
        public string AvatarUrl;
        public OnlineRaceRiderStatus Status;
        public string CountryCode;
        public string CarrerLevelName;
        public string CarrerLevelColor;
        public double Distance;
        public int Ftp;
        public User.UserGender Gender;
        public int Age;
        public int JerseyId;
        public string SkinColor;
        public string JerseyColor;
        public string CareerlevelLogoHorizontal;
    }
}
