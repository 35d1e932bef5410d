/*
 * A width-by-height frame of int pixels, stored row by row. Merge copies another frame in by
 * nearest-neighbour scaling.
 */
namespace SoundEngine3.AudioProcessing {
    public class VideoBuffer {
        public int[] BackBuffer { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public VideoBuffer(int width, int height) {
            Width = width;
            Height = height;

            BackBuffer = new int[width * height];
        }

        public void Merge(VideoBuffer buffer) {
            for (int x = 0; x < Width; x++) {
                // Maps each destination column to a source column by the width ratio, truncated.
                // Example: source width 100 into width 50 gives bufferx 2 for x 1.
                int bufferx = (int)(((double)buffer.Width) / ((double)Width) * x);

                for (int y = 0; y < Height; y++) {
                    int buffery = (int)(((double)buffer.Height) / ((double)Height) * y);

                    // Row y starts at y * Width.
                    int index = y * Width + x;
                    int bufferIndex = buffery * buffer.Width + bufferx;

                    // Overwrites the pixel rather than blending.
                    BackBuffer[index] = buffer.BackBuffer[bufferIndex];
                }
            }
        }
    }
}
