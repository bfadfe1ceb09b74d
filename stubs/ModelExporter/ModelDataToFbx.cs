// Stand-in for the outside ModelExporter assembly (an FBX exporter that is not part of this project):
// written from its one caller (Model.import of a VRM), it writes an ASCII FBX file of what the engine
// holds for the model: its nodes, named by the export type, and a mesh of its collision vertices at the
// given scale, which is empty, as the engine stand-in holds no geometry.
using System;
using System.IO;
using System.Linq;
using SharpZalvabexGfx;

namespace ModelExporter
{
    public enum ExportType
    {
        HumanoidBones,
        MixamoBones,
        Normal
    }

    public class ModelDataToFbx
    {
        public void Export(ModelDataWrap model, string path, ExportType type, float scale)
        {
            // Wraps the borrowed native model without owning it, so it is not disposed here.
            var data = new ModelData(model.Model);
            var nodes = data.getNodeNameList() ?? new string[0];
            var vertices = data.getMeshCollisionVertices() ?? new SharpZalvabexMath.Vector3[0];
            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine("; FBX 7.4.0 project file\nFBXHeaderExtension:  {\n\tFBXVersion: 7400\n}\nObjects:  {");
                writer.WriteLine("\tGeometry: 1, \"Geometry::\", \"Mesh\" {\n\t\tVertices: *" + vertices.Length * 3 + " {\n\t\t\ta: "
                    + string.Join(",", vertices.Select(v => FormattableString.Invariant($"{v.x * scale},{v.y * scale},{v.z * scale}"))) + "\n\t\t}\n\t}");
                for (int i = 0; i < nodes.Length; ++i)
                {
                    writer.WriteLine("\tModel: " + (i + 2) + ", \"Model::" + BoneName(nodes[i], type) + "\", \"LimbNode\" {\n\t}");
                }
                writer.WriteLine("}");
            }
        }

        // Mixamo rigs prefix their bones and start them upper-case ("hips" gives "mixamorig:Hips");
        // the humanoid and normal exports keep the names the model holds.
        private static string BoneName(string name, ExportType type)
        {
            if (type != ExportType.MixamoBones || name.Length == 0)
            {
                return name;
            }
            return "mixamorig:" + char.ToUpper(name[0]) + name.Substring(1);
        }
    }
}
