using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Builds one JPEG frame showing the images of several cameras in a grid of equal blocks.
    /// </summary>
    public class ImageGridMaker
    {
        /// <summary>
        /// Where the grid maker gets each camera's image, resized to a block.
        /// </summary>
        public interface IImagesSource
        {
            bool ImageExists(int camera_id);

            FrameData GetImage(int camera_id, System.Drawing.Size image_size, bool maintain_aspect);
        }

        IImagesSource _images_source = null;

        public ImageGridMaker(IImagesSource images_source)
        {
            _images_source = images_source;
        }

        /// <summary>
        /// Lays the cameras out row by row in the smallest square grid holding the blocks (4 gives
        /// 2x2, 9 gives 3x3), each image centred in its block on the background colour. Data[0] of
        /// the result holds the JPEG.
        /// </summary>
        public FrameData BuildGrid(int blocks, List<int> camera_ids, string resolution, bool maintain_aspect, Color background)
        {
            FrameData ret = new FrameData();

            System.Drawing.Size size = General.ParseResolution(resolution, new System.Drawing.Size(640, 480));
            int columns = Convert.ToInt32(Math.Ceiling(Math.Sqrt(blocks)));
            int rows = Convert.ToInt32(Math.Ceiling(blocks / (double)columns));
            System.Drawing.Size block = new System.Drawing.Size(size.Width / columns, size.Height / rows);

            using (Bitmap grid = new Bitmap(size.Width, size.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(grid))
                {
                    g.Clear(background);

                    for (int i = 0; i < blocks && i < camera_ids.Count; i++)
                    {
                        if (!_images_source.ImageExists(camera_ids[i]))
                        {
                            continue;
                        }

                        FrameData image = _images_source.GetImage(camera_ids[i], block, maintain_aspect);
                        if (image.Data.Count == 0)
                        {
                            continue;
                        }

                        using (Bitmap bm = new Bitmap(new MemoryStream(image.Data[0])))
                        {
                            int x = (i % columns) * block.Width + (block.Width - bm.Width) / 2;
                            int y = (i / columns) * block.Height + (block.Height - bm.Height) / 2;
                            g.DrawImage(bm, x, y, bm.Width, bm.Height);
                        }
                    }
                }

                MemoryStream output = new MemoryStream();
                grid.Save(output, ImageFormat.Jpeg);

                ret.Data.Add(output.ToArray());
                ret.Width = size.Width;
                ret.Height = size.Height;
            }

            return ret;
        }
    }
}
