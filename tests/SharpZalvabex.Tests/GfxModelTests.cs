/*
 * Exercises the graphics model layer: ModelData reading a .def beside an empty model file, Model
 * resources imported or converted into a project catalog, ModelInstance nodes and motions,
 * instances listed by stamp, releasing models for the tool, and vertex buffers filled from plain
 * and grid-packed vertices. ModelFile and Png build the inputs in fresh temporary folders, and the
 * Model tests run inside ResourceTests.InNewProject, so the shared catalog and current directory
 * are those of a new project. Native objects are freed explicitly with Dispose or Release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SharpZalvabexGfx;
using SharpZalvabexMath;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class GfxModelTests
    {
        // A model file with its .def beside it (the engine's model description) when def is given.
        static string ModelFile(string name, string def)
        {
            // Each model gets its own folder, so the images written beside it can't mix with
            // another test's.
            string dir = Path.Combine(Path.GetTempPath(), "model" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // The model file is empty; everything these tests read comes from the .def or, for the
            // import test, from text written into the file.
            File.WriteAllText(path, "");
            if (def != null)
                File.WriteAllText(Path.ChangeExtension(path, ".def"), def);
            return path;
        }

        static void Png(string path, int width)
        {
            // Height is fixed at 2; the width is what tests compare to tell images apart.
            using (var bmp = new System.Drawing.Bitmap(width, 2)) bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        }

        [Fact]
        public void ModelKeepsTheMaterialsMotionsAndTexturesItsDefGives()
        {
            // "mtl" starts a material (its name may hold spaces, as in "face cloth"), "shader" and
            // "DifMap" belong to the current material, and "anim" gives a name, start and end.
            const string def = "mtl body\nshader map\nDifMap body.png\nmtl face cloth\nanim walk 0 2\nanim run 2 3.5\n";
            string path = ModelFile("hero.fbx", def);
            Png(Path.Combine(Path.GetDirectoryName(path), "body.png"), 3);
            using (var md = new ModelData(path, Guid.NewGuid(), false))
            {
                Assert.Equal(new[] { "body", "face cloth" }, new[] { md.getMaterialInfo(0).getName(), md.getMaterialInfo(1).getName() });
                // face cloth has no DifMap line, so its texture name is empty.
                Assert.Equal(new[] { "body.png", "" }, new[] { md.getMaterialInfo(0).getDiffuseTextureName(), md.getMaterialInfo(1).getDiffuseTextureName() });
                // Index 2 is past the two materials and gives null.
                Assert.Null(md.getMaterialInfo(2));
                Assert.Equal(1, md.getMaterialIndex("face cloth"));
                Assert.Equal(new[] { "body.png" }, md.getTextureNameList());
                Assert.Equal(new List<string> { "walk", "run" }, md.getMotionNameList());
                // The motion's y is its end; the model end time 3.5 is the largest end among the
                // motions.
                Assert.Equal(3.5f, md.getMotion()["run"].y);
                Assert.Equal(3.5f, md.getEndTime());

                // Each material info needs its material GUID; the material is named after the info.
                md.setMaterialGUID(0, Guid.NewGuid());
                // false until every material info has a GUID, here one of two.
                Assert.False(md.evalMaterialCount());
                md.setMaterialGUID(1, Guid.NewGuid());
                Assert.True(md.evalMaterialCount());
                // Its section gives it its shader and the image in its slot.
                using (var m = md.getMaterial(0))
                using (var tex = m.getTexture("DifMap"))
                    Assert.Equal(new object[] { "body", "map", 3 }, new object[] { m.getName(), m.getShaderName(), tex.getWidth() });
                Assert.Null(md.getMaterial(2));

                md.saveDefFile(path + ".def");
                // Writing the def back reproduces the input text exactly.
                Assert.Equal(def, File.ReadAllText(path + ".def"));
            }
        }

        [Fact]
        public void ImportedModelWithoutADefTakesItsMaterialsAndTexturesFromItsOwnText()
        {
            GameData.ResourceTests.InNewProject(catalog =>
            {
                string src = ModelFile("hero.fbx", null);
                // No .def exists, so the material lines are written into the model file itself.
                File.WriteAllText(src, "mtl body\nDifMap body.png\n");
                Png(Path.Combine(Path.GetDirectoryName(src), "body.png"), 2);

                // Import is expected to bring body.png in as a Texture resource as well as the
                // model.
                var model = Mellero.Common.Resource.Model.import(src, Mellero.Common.Resource.Model.makeCreatePath(src), false, 1, false);

                var tex = catalog.getFiltered<Mellero.Common.Resource.Texture>().Single();
                var mtl = model.m_materialSet.getMaterial(0);
                Assert.Equal(src.Replace("hero.fbx", "body.png"), tex.ImportPath);
                // The material resource is named model name then material name in brackets.
                Assert.Equal("hero(body)", mtl.name);
                // The DifMap slot is recorded as AMap with the texture's guid in "N" form and the
                // file name.
                Assert.Contains("AMap " + tex.guId.ToString("N") + " body.png", mtl.m_image);
                // The model's material is the Material resource's own, with its shader.
                using (var m = model.m_mdl.getMaterial(0))
                    Assert.Equal(new object[] { mtl.getMaterial()._native, "a_n_rm" }, new object[] { m._native, m.getShaderName() });
            });
        }

        [Fact]
        public void ConvertedModelMakesATextureOfEachSectionImageAndAMaterialOfEachSection()
        {
            GameData.ResourceTests.InNewProject(catalog =>
            {
                // Unlike import, convert works on a file already inside the project, given
                // relative to the current directory.
                string path = Path.Combine("res", "map", "house.fbx");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
                File.WriteAllText(Path.ChangeExtension(path, ".def"), "mtl wall\nshader map\nDifMap wall.png\n");
                Png(Path.Combine("res", "map", "wall.png"), 5);

                var model = Mellero.Common.Resource.Model.convert(path, true, null);

                var mtl = model.m_materialSet.getMaterial(0);
                // The section's shader line gives map; the name follows the same "house(wall)"
                // pattern as import.
                Assert.Equal(new object[] { "house(wall)", "map" }, new object[] { mtl.name, mtl.getMaterial().getShaderName() });
                Assert.Equal(5, catalog.getFiltered<Mellero.Common.Resource.Texture>().Single().getTexture().getWidth());
            });
        }

        [Fact]
        public void InstancePlaysItsMotionsAndKeepsItsNodeTransforms()
        {
            string path = ModelFile("hero.fbx", "mtl body\n");
            using (var md = new ModelData(path, Guid.NewGuid(), false))
            {
                // A null material list makes the instance use the model's materials.
                var mi = new ModelInstance(md, null, Guid.NewGuid());
                // Without a material list the instance takes the model's materials.
                Assert.Equal(1, mi.getMaterialCount());
                using (var m = md.getMaterial(0))
                using (var b = mi.getMaterialInstance(0).getBaseMaterial())
                    Assert.Equal(m._native, b._native);

                // Root moved 10 along x and hand 1,2,3 locally; hand's combined matrix then has x
                // 11 in m30, while its own matrix keeps y 2 in m31.
                mi.setNodeMatrix("_root", Matrix4.translate(10, 0, 0));
                mi.setNodeMatrix("hand", Matrix4.translate(1, 2, 3));
                Assert.Equal(11f, mi.getNodeMatrix("hand").m30);
                NodeInstance hand = mi.getRootNode().getFirstChild();
                Assert.Equal(2f, hand.getMatrix().m31);
                Assert.Null(hand.getNextSibling());
                Assert.Equal(new[] { "_root", "hand" }, md.getNodeNameList());
                // A node name the model lacks gives the identity matrix instead of failing.
                Assert.Equal(Matrix4.identity(), mi.getNodeMatrix("foot"));

                // Motion names are lower-cased on the way in and on every look-up.
                mi.addMotion("Walk", md, 0, 1000, true, false, "Upper");
                // A range from 1 to 1 has zero length.
                mi.addMotion("Pose", md, 1, 1, true, false, "");
                Assert.True(mi.containsMotion("WALK"));
                Assert.Equal(new List<string> { "walk", "pose" }, mi.getMotionNameList());
                mi.playMotion("Walk", 0);
                Assert.Equal(0, mi.getMotionLoopCount());
                // A zero-length range is not looped: the pose reaches its end at once.
                mi.playMotion("POSE", 0);
                Assert.Equal(1, mi.getMotionLoopCount());
                // Instances are not in using blocks, so each is disposed by hand while the model
                // is still alive.
                mi.Dispose();
            }
        }

        [Fact]
        public void VrmRootIsFoundUnderItsOwnNameAndAMissingNodeGivesIdentity()
        {
            using (var md = new ModelData(ModelFile("avatar.vrm", null), Guid.NewGuid(), false))
            {
                var mi = new ModelInstance(md, new Material[0], Guid.Empty);
                // The vrm root is set as "_root_" yet read back under "_root": y 5 in m31.
                mi.setNodeMatrix("_root_", Matrix4.translate(0, 5, 0));
                Assert.Equal(5f, mi.getNodeMatrix("_root").m31);
                // A name that only begins like the root is not matched and gives identity.
                Assert.Equal(Matrix4.identity(), mi.getNodeMatrix("_root_x"));
                mi.Dispose();
            }
        }

        [Fact]
        public void InstancesListedByStampHoldTheirOwnReferences()
        {
            var stamp = Guid.NewGuid();
            using (var md = new ModelData(ModelFile("box.fbx", null), Guid.NewGuid(), false))
            {
                var a = new ModelInstance(md, null, stamp);
                var b = new ModelInstance(md, null, stamp);
                var other = new ModelInstance(md, null, Guid.NewGuid());
                // Two instances share the stamp and one does not; the list should hold just those
                // two.
                List<ModelInstance> list = ModelInstance.getModelInstanceListByStampGUID(stamp);
                // Compared by native pointer sorted by value, since the list holds its own wrapper
                // objects in no promised order.
                Assert.Equal(new[] { a, b }.Select(i => i.getNativeModelInstance()).OrderBy(p => (long)p), list.Select(i => i.getNativeModelInstance()).OrderBy(p => (long)p));
                a.Dispose();
                b.Dispose();
                // The listed instances still answer after a and b are disposed, then are disposed
                // themselves.
                Assert.All(list, i => Assert.Equal(stamp, i.getStampGUID()));
                list.ForEach(i => i.Dispose());
                other.Dispose();
            }
        }

        [Fact]
        public void OnlyAnOwnedModelIsReleasedForTheTool()
        {
            string path = ModelFile("box.fbx", "mtl a\n");
            // The one-argument constructor: releasing for the tool keeps its material info
            // readable until Dispose.
            var imported = new ModelData(path);
            imported.ReleaseForToolWithSync();
            Assert.Equal("a", imported.getMaterialInfo(0).getName());
            imported.Dispose();
            Assert.Null(imported.getMaterialInfo(0));

            // A model built with a GUID loses its native pointer when released for the tool.
            var owned = new ModelData(path, Guid.NewGuid(), false);
            owned.ReleaseForToolWithSync();
            Assert.Equal(IntPtr.Zero, owned.getNativeModelDataPtr());
            // A released model reports its material count as fine.
            Assert.True(owned.evalMaterialCount());
        }

        [Fact]
        public void GeomClusterHoldsTheVerticesTheBufferWasFilledWith()
        {
            var verts = new[]
            {
                new VertexPositionTextureColor(new Vector3(1, 2, 3), new Vector2(0, 1), new Color(1, 0, 0, 1)),
                new VertexPositionTextureColor(new Vector3(4, 5, 6), new Vector2(1, 0), new Color(0, 1, 0, 0.5f)),
            };
            var vb = new VertexBuffer();
            vb.setData(verts);
            // The managed struct size must equal the descriptor's byte size, or the stride used
            // below would misread the vertices.
            int stride = Marshal.SizeOf<VertexPositionTextureColor>();
            Assert.Equal(stride, VertexDescriptor.getByteSize(vb.getVertexDescriptorHandle()));
            using (var gc = new GeomCluster())
            {
                // The cluster is updated with the buffer and the vertex count, 2.
                gc.update(vb, verts.Length);
                // The stand-in's buffer handle points at the buffer's bytes.
                IntPtr data = Marshal.ReadIntPtr(vb.vbo);
                Assert.Equal(verts, Enumerable.Range(0, verts.Length).Select(i => Marshal.PtrToStructure<VertexPositionTextureColor>(data + i * stride)));
            }
            vb.Release();
        }

        [Fact]
        public void GridVerticesArePackedToHalfFloatsKeepingOnlyTheRed()
        {
            var v = new VertexPositionNormalMapTexture2Color(new Vector3(3, 0.5f, -2), new Vector2(1, 0), new Vector2(0, 0), new Color(0.25f, 1, 1, 1), new Vector3(0, 1, 0), new Vector3(1, 0, 0));
            // A 1×2 grid of cells holding 1 and 2 vertices, so index 2 is the third vertex in the
            // packed buffer.
            var cells = new List<VertexPositionNormalMapTexture2Color>[1, 2];
            cells[0, 0] = new List<VertexPositionNormalMapTexture2Color> { v };
            cells[0, 1] = new List<VertexPositionNormalMapTexture2Color> { v, v };
            var vb = new VertexBuffer();
            vb.setData(cells, new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            int stride = Marshal.SizeOf<VertexPositionNormalMapTexture2ColorCompressed>();
            Assert.Equal(stride, VertexDescriptor.getByteSize(vb.getVertexDescriptorHandle()));
            var p = Marshal.PtrToStructure<VertexPositionNormalMapTexture2ColorCompressed>(Marshal.ReadIntPtr(vb.vbo) + 2 * stride);
            // Half floats: 3 is 0x4200, 0.5 is 0x3800, −2 is 0xc000 and w is 0; 3 lies outside the
            // −1..1 box and is still stored as 3.
            Assert.Equal(new ushort[] { 0x4200, 0x3800, 0xc000, 0 }, new[] { p.posx, p.posy, p.posz, p.posw });
            // The first texture coordinate packs 1 to 0x3c00 and 0 to 0.
            Assert.Equal(new ushort[] { 0x3c00, 0 }, new[] { p.tc0x, p.tc0y });
            // Only red survives, kept as the float 0.25.
            Assert.Equal(0.25f, p.color);
            // 1 is the Y of the given upper corner, not the vertex's 0.5.
            Assert.Equal(1f, vb.maxCornerY);
            vb.Release();
        }
    }
}
