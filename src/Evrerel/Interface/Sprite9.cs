using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Nine-slice sprite: the corners keep their pixel size and the edges and centre stretch to
    /// fill size.
    /// </summary>
    public class Sprite9 : SpriteBase
    {
        //индексы треугольников сетки из 16 вершин
        private static int[] triangles = new int[54]
        {
        0, 1, 4, 4, 1, 5, 1, 2, 5, 5, 2, 6, 2, 3, 6, 6, 3, 7,
        4, 5, 8, 8, 5, 9, 6, 7, 10, 10, 7, 11,
        8, 9, 12, 12, 9, 13, 9, 10, 13, 13, 10, 14, 10, 11, 14, 14, 11, 15,
        5, 6, 9, 9, 6, 10,
        };

        public float BorderLeft;	//размер границ левой
        public float BorderRight;	//и правой групп
        public float BorderTop;		//размер границ верхней
        public float BorderBottom;	//и нижней групп

        //обновить сетку
        public override void UpdateMesh()
        {
            var r = ScaledUVSize(); //получаем размер текстуры

            var ws = r.x;			//ширина текстуры
            var hs = r.y;			//высота текстуры
            if ((ws == 0) || (hs == 0))
            {
                Debug.Log("sprite9:" + gameObject.name + " zero size texture");
                return;
            }

            //вычисляем положения вершин относительно центра:
            //x0,x3 строго равны -size.x/2,size.x/2;
            //y0,y3 строго равны -size.y/2,size.y/2;
            //расстояние между y0,y1 равно размеру BorderBottom
            //расстояние между y2,y3 равно размеру BorderTop
            //расстояние между x0,x1 равно размеру BorderLeft
            //расстояние между x2,x3 равно размеру BorderRight
            var y0 = -0.5f * size.y;
            // Borders are in pixels and scaled by PixelScale; if the borders add up to more than
            // size, the inner columns or rows cross over.
            var y1 = y0 + BorderBottom * PixelScale;
            var y3 = -y0;
            var y2 = y3 - BorderTop * PixelScale;
            var x0 = -0.5f * size.x;
            var x1 = x0 + BorderLeft * PixelScale;
            var x3 = -x0;
            var x2 = x3 - BorderRight * PixelScale;

            var m = meshFilter.mesh;

            //расставляем вершины в соответсвии с заранее вычисленными позициями 
            m.vertices = new Vector3[16]
            {
                new Vector3(x0,y0,0), new Vector3(x0,y1,0), new Vector3(x0,y2,0), new Vector3(x0,y3,0),
                new Vector3(x1,y0,0), new Vector3(x1,y1,0), new Vector3(x1,y2,0), new Vector3(x1,y3,0),
                new Vector3(x2,y0,0), new Vector3(x2,y1,0), new Vector3(x2,y2,0), new Vector3(x2,y3,0),
                new Vector3(x3,y0,0), new Vector3(x3,y1,0), new Vector3(x3,y2,0), new Vector3(x3,y3,0),
            };

            // The 54 indices are 18 triangles, two per cell, which fit the column-major vertex
            // order below (index = column * 4 + row).
            m.triangles = triangles;

            //UV координаты мы вычисляем на основании следующих данных
            //	Uv_Left,Uv_Width,UvScale,Ws - координаты UV и размер текстуры, масштаб UV координат и размер текстуры
            var uv_top_pixels = uv_top * uvScale;
            var uv_width_pixels = uv_width * uvScale;
            var uv_left_pixels = uv_left * uvScale;
            var uv_height_pixels = uv_height * uvScale;
            var BorderBottom_pixels = BorderBottom * uvScale;
            var BorderTop_pixels = BorderTop * uvScale;
            var BorderLeft_pixels = BorderLeft * uvScale;
            var BorderRight_pixels = BorderRight * uvScale;
            // V is flipped (1 - ...) because uv_top counts from the top of the texture; e.g. top
            // 0, height 32 on a 64-high texture gives v 0.5 for u0.
            var u0 = new Vector2(uv_left_pixels / ws, 1 - (uv_top_pixels + uv_height_pixels) / hs);
            var u1 = new Vector2((uv_left_pixels + BorderLeft_pixels) / ws, 1 - (uv_top_pixels + uv_height_pixels - BorderBottom_pixels) / hs);
            var u2 = new Vector2((uv_left_pixels + uv_width_pixels - BorderRight_pixels) / ws, 1 - (uv_top_pixels + BorderTop_pixels) / hs);
            var u3 = new Vector2((uv_left_pixels + uv_width_pixels) / ws, 1 - uv_top_pixels / hs);

            //расставляем UV координаты в соответсвии с заранее вычисленными позициями 
            m.uv = new Vector2[16]
            {
                u0, new Vector2(u0.x,u1.y), new Vector2(u0.x,u2.y), new Vector2(u0.x,u3.y),
                new Vector2(u1.x,u0.y), u1, new Vector2(u1.x,u2.y), new Vector2(u1.x,u3.y),
                new Vector2(u2.x,u0.y), new Vector2(u2.x,u1.y), u2, new Vector2(u2.x,u3.y),
                new Vector2(u3.x,u0.y), new Vector2(u3.x,u1.y), new Vector2(u3.x,u2.y), u3,
            };

            m.RecalculateBounds();
        }
    }
}
