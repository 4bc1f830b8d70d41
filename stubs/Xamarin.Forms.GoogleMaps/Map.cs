// Stand-in for the Xamarin.Forms.GoogleMaps package: the map view. It holds its circles,
// polylines, type, settings and camera; no map renderer draws it here, so a snapshot is a blank
// 1x1 PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street
    }

    public sealed class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }

        public bool ZoomGesturesEnabled { get; set; }
    }

    public sealed class CameraPosition
    {
        internal CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    public class Map : View
    {
        public IList<Circle> Circles { get; } = new List<Circle>();

        public IList<Polyline> Polylines { get; } = new List<Polyline>();

        public MapType MapType { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(), 0);

        public Thickness Padding { get; set; }

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Shows the region: the camera centres on it, at the zoom where the region's diameter
        /// fills the map's width (256 units a tile at zoom 0; a map camera keeps zoom in 0..21).
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            // VisibleRegion and CameraPosition change at once and animate is ignored here, while
            // in the library the native map moves the camera and animate decides whether the move
            // is animated.
            VisibleRegion = mapSpan;
            double width = WidthRequest > 0 ? WidthRequest : 256;
            double worldMeters = 40075016.686 * Math.Cos(mapSpan.Center.Latitude * Math.PI / 180);
            double zoom = Math.Log(worldMeters * width / (256 * 2 * mapSpan.Radius.Meters), 2);
            CameraPosition = new CameraPosition(mapSpan.Center, Math.Max(0, Math.Min(21, zoom)));
        }

        public Task<Stream> TakeSnapshot()
        {
            // Always the same blank 1x1 white PNG, while the library captures the image of the
            // drawn map.
            return Task.FromResult<Stream>(new MemoryStream(BlankPng()));
        }

        // A 1x1 white PNG: signature, IHDR, IDAT (zlib, one stored block), IEND.
        static byte[] BlankPng()
        {
            byte[] pixelRow = { 0, 255, 255, 255 };
            var zlib = new MemoryStream();
            zlib.Write(new byte[] { 0x78, 0x01, 1, (byte)pixelRow.Length, 0, (byte)~pixelRow.Length, 0xFF }, 0, 7);
            zlib.Write(pixelRow, 0, pixelRow.Length);
            WriteBigEndian(zlib, Adler32(pixelRow));

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            WriteBigEndian(s, (uint)data.Length);
            s.Write(typeAndData, 0, typeAndData.Length);
            WriteBigEndian(s, Crc32(typeAndData));
        }

        static void WriteBigEndian(Stream s, uint value)
        {
            s.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        static uint Adler32(byte[] bytes)
        {
            uint a = 1, b = 0;
            foreach (byte x in bytes)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }
}
