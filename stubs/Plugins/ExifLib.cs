// Stand-in for ExifLib (ExifLib.PCL's ExifReader.ReadJpeg), not the real package: reads the EXIF
// orientation tag (0x0112) of IFD0 from a JPEG's APP1 segment.
using System.IO;

namespace ExifLib
{
    /// <summary>The EXIF orientation values 1 to 8; Undefined when the stream has none.</summary>
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; set; }
    }

    public static class ExifReader
    {
        /// <summary>A stream that is not a JPEG, or has no EXIF orientation, gives Undefined.</summary>
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var info = new JpegInfo();
            if (stream.ReadByte() != 0xFF || stream.ReadByte() != 0xD8)
            {
                return info;
            }
            while (stream.ReadByte() == 0xFF)
            {
                int marker = stream.ReadByte();
                while (marker == 0xFF)
                {
                    marker = stream.ReadByte();
                }
                // End of image or start of the compressed data: no metadata after these.
                if (marker < 0 || marker == 0xD9 || marker == 0xDA)
                {
                    break;
                }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    continue;
                }
                int high = stream.ReadByte();
                int low = stream.ReadByte();
                int length = ((high << 8) | low) - 2;
                if (low < 0 || length < 0)
                {
                    break;
                }
                byte[] data = new byte[length];
                int read = 0;
                for (int n; read < length && (n = stream.Read(data, read, length - read)) > 0; read += n)
                {
                }
                if (read < length)
                {
                    break;
                }
                if (marker == 0xE1 && length > 14 && data[0] == 'E' && data[1] == 'x' && data[2] == 'i' && data[3] == 'f' && data[4] == 0 && data[5] == 0)
                {
                    info.Orientation = ReadOrientation(data, 6);
                    break;
                }
            }
            return info;
        }

        private static ExifOrientation ReadOrientation(byte[] data, int tiff)
        {
            bool little = data[tiff] == 'I' && data[tiff + 1] == 'I';
            if (!little && !(data[tiff] == 'M' && data[tiff + 1] == 'M'))
            {
                return ExifOrientation.Undefined;
            }
            int U16(int at) => at + 2 > data.Length ? -1 : little ? data[at] | (data[at + 1] << 8) : (data[at] << 8) | data[at + 1];
            long U32(int at) => at + 4 > data.Length ? -1 : little
                ? (uint)(data[at] | (data[at + 1] << 8) | (data[at + 2] << 16) | (data[at + 3] << 24))
                : (uint)((data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3]);

            long ifd = U32(tiff + 4);
            if (U16(tiff + 2) != 42 || ifd < 8 || tiff + ifd + 2 > data.Length)
            {
                return ExifOrientation.Undefined;
            }
            int start = tiff + (int)ifd;
            int count = U16(start);
            for (int i = 0; i < count; i++)
            {
                int entry = start + 2 + i * 12;
                if (entry + 12 > data.Length)
                {
                    break;
                }
                // Orientation is one SHORT (type 3), kept in the first two bytes of the value field.
                if (U16(entry) == 0x0112 && U16(entry + 2) == 3)
                {
                    int value = U16(entry + 8);
                    return value >= 1 && value <= 8 ? (ExifOrientation)value : ExifOrientation.Undefined;
                }
            }
            return ExifOrientation.Undefined;
        }
    }
}
