/*
 * Nests the ImageType enumeration in an empty class, referenced as Enums.ImageType.
 */
namespace PrileFen.Helpers
{
    public class Enums
    {
        public Enums()
        {
        }

        public enum ImageType
        {
            SpecieThumb,
            LogThumb,
            ImageFull,
            ImageThumb
        }
    }
}
