// Stand-in for the Unity engine: a texture that knows whether its bytes were an image.
namespace UnityEngine
{
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
        }

        /// <summary>
        /// True when the bytes are a PNG or a JPEG, as the engine decodes only those.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            var png = data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            var jpeg = data[0] == 0xFF && data[1] == 0xD8;
            return png || jpeg;
        }
    }
}
