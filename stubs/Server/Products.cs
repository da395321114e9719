// Stand-in for the game's backend: the equipment shop's product list and details in Chinese or English, with their PNG images drawn on request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Server
{
    public sealed partial class BackendServer
    {
        public sealed class Product
        {
            public int id, imageCount;
            public string nameZh, nameEn, subtitleZh, subtitleEn, price;
        }

        public readonly List<Product> Products = new List<Product>
        {
            new Product { id = 1, imageCount = 3, nameZh = "竞速穿越机", nameEn = "Racing FPV Drone", subtitleZh = "碳纤维机架，五寸桨", subtitleEn = "Carbon frame, 5-inch props", price = "¥1299" },
            new Product { id = 2, imageCount = 2, nameZh = "航拍无人机", nameEn = "Camera Drone", subtitleZh = "三轴云台，4K 画质", subtitleEn = "3-axis gimbal, 4K video", price = "¥3999" },
            new Product { id = 3, imageCount = 1, nameZh = "遥控器", nameEn = "Radio Controller", subtitleZh = "十六通道", subtitleEn = "16 channels", price = "¥699" }
        };

        private string ImageUrl(Product p, int index) => Url + "product/images/" + p.id + "-" + index + ".png";

        private void AddProductRoutes()
        {
            foreach (var lang in new[] { "zh", "en" })
            {
                bool zh = lang == "zh";
                Route("GET product/" + lang + "/page-product", c =>
                {
                    int size = Math.Max(1, c.Int("pageSize")), page = Math.Max(1, c.Int("pageNum"));
                    return new
                    {
                        list = Products.Skip((page - 1) * size).Take(size)
                            .Select(p => new { p.id, mainImage = ImageUrl(p, 0), name = zh ? p.nameZh : p.nameEn }),
                        maxPageNum = (Products.Count + size - 1) / size, pageNum = page, pageSize = size, total = Products.Count
                    };
                });
                Route("GET product/" + lang + "/product-detail", c =>
                {
                    var p = Products.FirstOrDefault(v => v.id == c.Int("id")) ?? throw new Refusal(3001, "产品不存在");
                    return new
                    {
                        p.id, name = zh ? p.nameZh : p.nameEn, subtitle = zh ? p.subtitleZh : p.subtitleEn, p.price,
                        mainImage = ImageUrl(p, 0), images = Enumerable.Range(0, p.imageCount).Select(i => ImageUrl(p, i)),
                        webLink = Url + "shop/" + p.id, appLink = (string)null, appPackageName = (string)null
                    };
                });
            }
            // "1-2.png" is product 1's third image: 4 + index pixels wide, 3 high, in a colour of its own.
            RawRoute("GET product/images/*", (c, response) =>
            {
                var name = c.Rest.Replace(".png", "").Split('-');
                Product p = null;
                if (name.Length != 2 || !int.TryParse(name[0], out var id) || !int.TryParse(name[1], out var index) ||
                    (p = Products.FirstOrDefault(v => v.id == id)) == null || index < 0 || index >= p.imageCount)
                {
                    Send(response, 404, "text/plain", new byte[0]);
                    return;
                }
                int w = 4 + index, h = 3;
                var pixels = new byte[w * h * 4];
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    pixels[i] = (byte)(60 * id);
                    pixels[i + 1] = (byte)(80 * index);
                    pixels[i + 2] = 200;
                    pixels[i + 3] = 255;
                }
                var png = new MemoryStream();
                new StbImageWriteSharp.ImageWriter().WritePng(pixels, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
                Send(response, 200, "image/png", png.ToArray());
            });
        }

        /// <summary>Writes a whole reply of the given status and type.</summary>
        private static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            try
            {
                response.StatusCode = status;
                response.ContentType = type;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception) { }
        }
    }
}
