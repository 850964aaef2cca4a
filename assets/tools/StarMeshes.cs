// Makes the star meshes of the Sky scene's view Prefabs/Sky/Stars and the index StarsScript reads,
// from the stars of the sky database's text (assets/StreamingAssets/objects.sql):
//   assets/Resources/Meshes/Stars/Stars<n>.mesh.json  one quad a star, brightest first: its four
//     vertices the star's direction (SkyUtils.RaDecToWorld), uv the quad's corners, uv2.x the
//     star's size (Star.MagnitudeIndex / 2);
//   assets/StreamingAssets/catalogs/StarsIndex  for each star id, in order, a 32-bit
//     (buffer << 14) + place of its quad.
// Stars of magnitude under 3 go to the first mesh, the rest to the second.
// Run from the repository's root: dotnet run assets/tools/StarMeshes.cs
#:project ../../src/Evrerel.csproj
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Evrerel.Sky;

const float BrightLimit = 3;
var row = new Regex(@"^\((\d+),(?:NULL|'[^']*'),(-?[\d.]+),(-?[\d.]+),(-?[\d.]+),");
var stars = new List<Star>();
bool inStars = false;
foreach (var line in File.ReadLines("assets/StreamingAssets/objects.sql"))
{
    if (line.StartsWith("CREATE TABLE"))
        inStars = line.StartsWith("CREATE TABLE Star ");
    var m = row.Match(line);
    if (inStars && m.Success)
    {
        var star = new Star { id = int.Parse(m.Groups[1].Value), magnitude = float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) };
        star.ra = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
        star.dec = float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
        stars.Add(star);
    }
}

var buffers = new[] { stars.Where(x => x.magnitude < BrightLimit), stars.Where(x => x.magnitude >= BrightLimit) }
    .Select(x => x.OrderBy(s => s.magnitude).ThenBy(s => s.id).ToList()).ToArray();
var packed = new int[stars.Max(x => x.id) + 1];
Directory.CreateDirectory("assets/Resources/Meshes/Stars");
for (int b = 0; b < buffers.Length; b++)
{
    var vertices = new List<string>();
    var uv = new List<string>();
    var uv2 = new List<string>();
    var triangles = new List<string>();
    for (int i = 0; i < buffers[b].Count; i++)
    {
        var star = buffers[b][i];
        packed[star.id] = (b << 14) + i;
        var d = SkyUtils.RaDecToWorld(star.ra, star.dec);
        string v = string.Format(CultureInfo.InvariantCulture, "[{0:0.######},{1:0.######},{2:0.######}]", d.x, d.y, d.z);
        string size = string.Format(CultureInfo.InvariantCulture, "[{0:0.###},0]", star.MagnitudeIndex / 2);
        vertices.AddRange(new[] { v, v, v, v });
        uv.AddRange(new[] { "[0,0]", "[0,1]", "[1,0]", "[1,1]" });
        uv2.AddRange(new[] { size, size, size, size });
        int q = i * 4;
        triangles.Add(string.Join(",", q, q + 1, q + 2, q + 2, q + 1, q + 3));
    }
    var json = new StringBuilder();
    json.Append("{\n \"vertices\": [").Append(string.Join(",", vertices)).Append("],\n");
    json.Append(" \"uv\": [").Append(string.Join(",", uv)).Append("],\n");
    json.Append(" \"uv2\": [").Append(string.Join(",", uv2)).Append("],\n");
    json.Append(" \"triangles\": [").Append(string.Join(",", triangles)).Append("]\n}\n");
    File.WriteAllText("assets/Resources/Meshes/Stars/Stars" + b + ".mesh.json", json.ToString());
}

using (var index = new BinaryWriter(File.Create("assets/StreamingAssets/catalogs/StarsIndex")))
{
    foreach (int p in packed)
        index.Write(p);
}
Console.WriteLine("{0} stars: {1}", stars.Count, string.Join(", ", buffers.Select(x => x.Count)));
