/*
 * Rider profile message written in a fixed field order. Weight, JerseyId and ColorSkin are added
 * at the end only from version 3, so older versions stop before them. The avatar URL is replaced
 * by a short token when it is exactly the standard avatar path for this rider's Id on one of three
 * hosts. The reader expands the token again using the Id.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RiderInfo : IMPNetSerializable
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string AvatarUrl { get; set; }
        public float Ftp { get; set; }
        public float Weight { get; set; }
        public bool IsRace { get; set; }
        public RiderGender Gender { get; set; }
        public MPColor Color { get; set; }
        public MPColor ColorSkin { get; set; }
        public ushort JerseyId { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.Id);
            w.Put(this.Username);
            // Compression depends on this.Id. Id is written first and read first, so the reader
            // already has it when it expands the token.
            w.Put(this.CompressAvatarUrl(this.AvatarUrl));
            w.Put(this.Ftp);
            w.Put(this.IsRace);
            w.Put((byte)this.Gender);
            this.Color.Serialize(w, version);
            // Both sides must use the same version. Below 3, these fields are not sent, and on
            // read they stay unchanged.
            if (version >= 3)
            {
                w.Put(Weight);
                w.Put(JerseyId);
                this.ColorSkin.Serialize(w, version);
            }
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Id = r.GetInt();
            this.Username = r.GetString(2048);
            this.AvatarUrl = this.DecompressAvatarUrl(r.GetString(2048));
            this.Ftp = r.GetFloat();
            this.IsRace = r.GetBool();
            this.Gender = (RiderGender) r.GetByte();
            this.Color = new MPColor(r, version);
            if (version >= 3)
            {
                this.Weight = r.GetFloat();
                this.JerseyId = r.GetUShort();
                this.ColorSkin = new MPColor(r, version);
            }
        }

        private string CompressAvatarUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            // StartsWith is only a quick filter. The equality check with the expanded token makes
            // sure only the exact standard path is replaced. For Id 42, that host's
            // useravatar/42/avatar_mobile.jpg becomes "$1", while any other file name on the host
            // is sent in full.
            if (url.StartsWith("https://cdn.ridehub.example") && url == this.DecompressAvatarUrl("$1"))
                return "$1";
            if (url.StartsWith("https://storage.googleapis.com/cdn.ridehub.example") && url == this.DecompressAvatarUrl("$2"))
                return "$2";
            if (url.StartsWith("https://cdndev.ridehub.example") && url == this.DecompressAvatarUrl("$3"))
                return "$3";
            return url;
        }

        private string DecompressAvatarUrl(string url)
        {
            // Any string other than the three tokens is returned unchanged, so full URLs pass
            // through.
            if (string.IsNullOrEmpty(url)) return url;
            switch (url)
            {
                case "$1": return $"https://cdn.ridehub.example/useravatar/{this.Id}/avatar_mobile.jpg";
                case "$2": return $"https://storage.googleapis.com/cdn.ridehub.example/useravatar/{this.Id}/avatar_mobile.jpg";
                case "$3": return $"https://cdndev.ridehub.example/useravatar/{this.Id}/avatar_mobile.jpg";
                default: return url;
            }
        }
    }
}
