/*
 * Describes one collision or rigid-body part of a physics setup and turns it into physics-engine
 * objects. save and load stream the fields in one fixed order as a chunk. The stream keeps
 * placeholder values in it, and load has early-exit checkpoints, so a shorter record leaves its
 * later fields at their initial values. createCollider and createRigidBody dispatch on the shape
 * to the PhysicsBase factory methods and scale the size by the given scale, with calcCapsuleSize
 * turning the stored capsule size into a radius and a straight height. createSixDofConstraint
 * joins a rigid body, found by name in a PhysicsObject, to the part named by parentname, so the
 * bodies must exist before it runs.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Mellero.Common.Rom;
using Vector3 = SharpZalvabexMath.Vector3;

namespace Mellero.Common.Resource
{
    public class CollisionInfo : IChunk
    {
        public String name = "collision";
        public String attachnode = "_root";
        /// <summary>
        /// Type, Shape and CapsuleAxis are saved by member name and parsed back with Enum.Parse, so
        /// renaming a member makes existing data fail to load.
        /// </summary>
        public Type type;
        public Shape shape;
        public CapsuleAxis axis = CapsuleAxis.Y;
        /// <summary>
        /// Only consulted when shape is Mesh. Building it runs the ResourceHolder constructor,
        /// which adds it to Util.sReferenceList whenever a current catalog is set.
        /// </summary>
        public ResourceHolder mesh = new ResourceHolder();
        public Microsoft.Xna.Framework.Vector3 position = Microsoft.Xna.Framework.Vector3.Zero;
        public Microsoft.Xna.Framework.Vector3 rotate = Microsoft.Xna.Framework.Vector3.Zero;
        /// <summary>
        /// For Box and Vehicle these are the three box dimensions handed to the box factory. For
        /// Sphere only X is used, as the radius. For Capsule X is the radius and Y the total length
        /// including both caps.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 size = Microsoft.Xna.Framework.Vector3.One;
        public Boolean gravity = true;
        public Single mass = 1.0f;
        public Single friction = 1.0f;
        public Single restitution = 1.0f;
        public Single linearDamping = 0.2f;
        public Single angularDamping = 0.2f;

        public Boolean[] positionFreeze = new Boolean[3];       //固定する軸
        public Boolean[] angleFreeze = new Boolean[3];          //固定する軸
        public Single positionDrag = 1.0f;                      //移動抵抗
        public Single angleDrag = 1.0f;                         //回転抵抗

        public String parentname = "";
        public Microsoft.Xna.Framework.Vector3 upperSlideLimit = Microsoft.Xna.Framework.Vector3.Zero;
        public Microsoft.Xna.Framework.Vector3 lowerSlideLimit = Microsoft.Xna.Framework.Vector3.Zero;
        /// <summary>
        /// Angular limits are in degrees, and createSixDofConstraint converts them to radians. The
        /// slide limits above are passed through unchanged.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 lowerAngularLimit = new Microsoft.Xna.Framework.Vector3(-180);
        public Microsoft.Xna.Framework.Vector3 upperAngularLimit = new Microsoft.Xna.Framework.Vector3(180);
        /// <summary>
        /// spring, stiffness and damping must each hold at least six entries, since save and load
        /// loop over exactly six. An entry past the sixth is never saved, and fewer than six makes
        /// save throw.
        /// </summary>
        public Boolean[] spring = new Boolean[6];               //バネを使うかどうか
        public Single[] stiffness = new Single[6];              //バネ係数
        public Single[] damping = new Single[] {0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f};        //ダンピング係数
        public Microsoft.Xna.Framework.Vector3 pivot = Microsoft.Xna.Framework.Vector3.Zero;
        /// <summary>
        /// Written and read as 16 raw bytes at the very end of the record.
        /// </summary>
        public Guid reserved = Guid.Empty;

        public enum Type
        {
            Collision,
            RigidBody,
            Kinematic,
            Trigger,
            Control,
        }

        //Geomの種類
        public enum Shape
        {
            Box = 0,
            Sphere = 1,
            Capsule = 2,
            Mesh = 3,
            Vehicle = 4
        };
        //カプセルの向き
        public enum CapsuleAxis
        {
            X = 0,
            Y = 1,
            Z = 2,
        };

        /// <summary>
        /// The name is not consulted. An accessory gets only the DYNAMICBODY bit (1 &lt;&lt; 15,
        /// i.e. 32768), and anything else gets the caller's defaultMask unchanged.
        /// </summary>
        public ushort getMaskFromName(ushort defaultMask = 0)
        {
            return this.accessory ? (ushort)CollisionType.DYNAMICBODY : defaultMask;
        }

        [FlagsAttribute]
        public enum CollisionType
        {
            DYNAMICBODY = 1 << 15,
        };

        public Boolean accessory;       //装飾品かどうか

        public Boolean useSixDof = false;   //六自由度拘束をつけるかどうか

        /// <summary>
        /// Only Mesh shapes can be in error, and only when the mesh holder reports one, for example
        /// a set guid that resolves to no item.
        /// </summary>
        public Boolean IsError(Boolean inCheckDispOnly)
        {
            return shape == Shape.Mesh && mesh.IsError(inCheckDispOnly);
        }

        /// <summary>
        /// This order is the record layout and must match load step for step. load returns at each
        /// isStreamEnded checkpoint, so data appended after reserved leaves shorter records
        /// readable.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(name);
            writer.Write(attachnode);

            writer.Write(type.ToString());
            // Placeholder boolean that load reads and discards, kept so the byte layout does not
            // shift.
            writer.Write(false);    //v29時点ではfalse固定のまま保存しておいて読み込む時に捨てる
            writer.Write(shape.ToString());
            // The mesh guid is always written as 16 bytes, even when it is empty.
            writer.Write(mesh.getGuid().ToByteArray());
            writer.Write(position.X);
            writer.Write(position.Y);
            writer.Write(position.Z);
            writer.Write(rotate.X);
            writer.Write(rotate.Y);
            writer.Write(rotate.Z);
            writer.Write(size.X);
            writer.Write(size.Y);
            writer.Write(size.Z);
            writer.Write(axis.ToString());
            // Two Int32 zeros fill slots that load reads back as UInt32 and ignores. Both types
            // are four bytes, so the layout lines up. The real restitution value is written near
            // the end of the record.
            writer.Write(0); // restitution
            writer.Write(0); // mask
            writer.Write(gravity);
            writer.Write(mass);

            writer.Write(positionFreeze[0]);
            writer.Write(positionFreeze[1]);
            writer.Write(positionFreeze[2]);
            
            writer.Write(angleFreeze[0]);
            writer.Write(angleFreeze[1]);
            writer.Write(angleFreeze[2]);

            writer.Write(positionDrag);
            writer.Write(angleDrag);

            writer.Write(useSixDof);

            // A null parentname is stored as an empty string, because BinaryWriter.Write(string)
            // throws on null.
            writer.Write(parentname == null ? "" : parentname);
            writer.Write(lowerSlideLimit.X);
            writer.Write(lowerSlideLimit.Y);
            writer.Write(lowerSlideLimit.Z);
            writer.Write(upperSlideLimit.X);
            writer.Write(upperSlideLimit.Y);
            writer.Write(upperSlideLimit.Z);
            writer.Write(lowerAngularLimit.X);
            writer.Write(lowerAngularLimit.Y);
            writer.Write(lowerAngularLimit.Z);
            writer.Write(upperAngularLimit.X);
            writer.Write(upperAngularLimit.Y);
            writer.Write(upperAngularLimit.Z);
            // The spring flag and stiffness are interleaved per entry, giving six bool/float
            // pairs.
            for(int i=0; i<6; i++)
            {
                writer.Write(spring[i]);
                writer.Write(stiffness[i]);
            }
            writer.Write(pivot.X);
            writer.Write(pivot.Y);
            writer.Write(pivot.Z);

            // Placeholder string that load reads into an unused local.
            writer.Write("dummy");
            for(int i=0; i<6; i++)
            {
                writer.Write(damping[i]);
            }
            writer.Write(accessory);
            writer.Write(friction);
            writer.Write(restitution);
            writer.Write(linearDamping);
            writer.Write(angularDamping);
            writer.Write(reserved.ToByteArray());
        }

        /// <summary>
        /// Fields after a checkpoint are only assigned when the stream still has data, so calling
        /// this on a reused instance keeps that instance's old values for the missing tail.
        /// </summary>
        public void load(BinaryReader reader)
        {
            name = reader.ReadString();
            attachnode = reader.ReadString();

            // Enum.Parse throws ArgumentException for a name that is not a member, which aborts
            // the whole load.
            type = (Type)Enum.Parse(typeof(Type), reader.ReadString());
            reader.ReadBoolean();   //v29時点で捨てる
            shape = (Shape)Enum.Parse(typeof(Shape), reader.ReadString());
            mesh.setGuid(Util.readGuid(reader));
            position.X = reader.ReadSingle();
            position.Y = reader.ReadSingle();
            position.Z = reader.ReadSingle();
            rotate.X = reader.ReadSingle();
            rotate.Y = reader.ReadSingle();
            rotate.Z = reader.ReadSingle();
            size.X = reader.ReadSingle();
            size.Y = reader.ReadSingle();
            size.Z = reader.ReadSingle();
            axis = (CapsuleAxis)Enum.Parse(typeof(CapsuleAxis), reader.ReadString());
            reader.ReadUInt32(); // restitution
            reader.ReadUInt32(); // mask
            gravity = reader.ReadBoolean();
            mass = reader.ReadSingle();

            positionFreeze[0] = reader.ReadBoolean();
            positionFreeze[1] = reader.ReadBoolean();
            positionFreeze[2] = reader.ReadBoolean();
            
            angleFreeze[0] = reader.ReadBoolean();
            angleFreeze[1] = reader.ReadBoolean();
            angleFreeze[2] = reader.ReadBoolean();

            positionDrag = reader.ReadSingle();
            angleDrag = reader.ReadSingle();

            // For Catalog.sRomVersion 28 or lower, the stored Y is lengthened by two radii into
            // the total length that calcCapsuleSize later reduces by 2r. For example, radius 0.5
            // and Y 1 become Y 2. This runs before the first checkpoint, so it applies to every
            // capsule record of those versions.
            if (Catalog.sRomVersion <= 28 && shape == Shape.Capsule)
            {
                size.Y = size.Y + size.X * 2;
            }

            // Each checkpoint stops when no data remains, so the six-dof block and everything
            // after it keep their initial values.
            if (Util.isStreamEnded(reader))
                return;

            useSixDof = reader.ReadBoolean();

            parentname = reader.ReadString();
            lowerSlideLimit.X = reader.ReadSingle();
            lowerSlideLimit.Y = reader.ReadSingle();
            lowerSlideLimit.Z = reader.ReadSingle();
            upperSlideLimit.X = reader.ReadSingle();
            upperSlideLimit.Y = reader.ReadSingle();
            upperSlideLimit.Z = reader.ReadSingle();
            lowerAngularLimit.X = reader.ReadSingle();
            lowerAngularLimit.Y = reader.ReadSingle();
            lowerAngularLimit.Z = reader.ReadSingle();
            upperAngularLimit.X = reader.ReadSingle();
            upperAngularLimit.Y = reader.ReadSingle();
            upperAngularLimit.Z = reader.ReadSingle();
            for (int i = 0; i < 6; i++)
            {
                spring[i] = reader.ReadBoolean();
                stiffness[i] = reader.ReadSingle();
            }

            if (Util.isStreamEnded(reader))
                return;

            pivot.X = reader.ReadSingle();
            pivot.Y = reader.ReadSingle();
            pivot.Z = reader.ReadSingle();

            // Matches the "dummy" string written by save; the value is not used.
            var dummy = reader.ReadString();

            if (Util.isStreamEnded(reader))
                return;

            for (int i = 0; i < 6; i++)
            {
                damping[i] = reader.ReadSingle();
            }

            if (Util.isStreamEnded(reader))
                return;

            accessory = reader.ReadBoolean();
            friction = reader.ReadSingle();
            restitution = reader.ReadSingle();
            linearDamping = reader.ReadSingle();
            angularDamping = reader.ReadSingle();

            if (Util.isStreamEnded(reader))
                return;

            reserved = Util.readGuid(reader);
        }

        /// <summary>
        /// Builds the part's local offset from position, scaled per axis by positionScale,
        /// multiplied by rotations about Z, Y and X in that product order. The rotations are
        /// converted from degrees, so rotate.Y 90 gives Pi/2. rotate itself is not scaled.
        /// </summary>
        public Matrix4 getOffsetMatrix(Vector3 positionScale)
        {
            return Matrix4.translate(position.X * positionScale.x, position.Y * positionScale.y, position.Z * positionScale.z)
                        * Matrix4.rotateZ(rotate.Z * MathHelper.Pi / 180)
                        * Matrix4.rotateY(rotate.Y * MathHelper.Pi / 180)
                        * Matrix4.rotateX(rotate.X * MathHelper.Pi / 180);
        }

        /// <summary>
        /// The radius comes from size.X and the total length from size.Y, raised to at least 2r.
        /// The length scales along the capsule axis, and the radius by the larger of the two other
        /// scale components. The returned height is the straight part between the caps, clamped at
        /// 0. With size (0.5, 3), axis Y and scale (2, 1, 1), the radius is 1, the length is 3 and
        /// the height is 1. With size (1, 1) at scale 1, the radius is 1 and the height is 0.
        /// </summary>
        private static void calcCapsuleSize(out float radius, out float height, Vector3 scale, Microsoft.Xna.Framework.Vector3 size, CapsuleAxis axis)
        {
            radius = size.X;  //半径r
            height = size.Y;   //高さh

            if(height < radius * 2)
                height = radius * 2; //最低でも幅分は確保

            if (axis == CapsuleAxis.X)
            {
                height *= scale.x;
                radius *= Math.Max(scale.y, scale.z);
            }
            else if (axis == CapsuleAxis.Y)
            {
                height *= scale.y;
                radius *= Math.Max(scale.x, scale.z);
            }
            else
            {
                height *= scale.z;
                radius *= Math.Max(scale.y, scale.x);
            }

            height -= radius * 2;
            if (height < 0)
                height = 0;
        }

        /// <summary>
        /// Vehicle builds the same box collider as Box. A Shape value outside the five members
        /// matches no branch and returns null.
        /// </summary>
        public static Collider createCollider(PhysicsBase physics, Matrix4 mtx, Vector3 scale, UInt16 group, UInt16 mask,
                                              Shape shape, Microsoft.Xna.Framework.Vector3 size, ResourceHolder mesh, CapsuleAxis axis)
        {
            Collider collider = null;

            if (shape == Shape.Mesh)
            {
                // The mesh collider receives the scaled size as a single scale vector rather than
                // as separate dimensions.
                collider = physics.createTriMeshCollider(mesh.getGuid(), mtx, new Vector3(size.X * scale.x, size.Y * scale.y, size.Z * scale.z), group, mask);
            }
            else if (shape == Shape.Box || shape == Shape.Vehicle)
            {
                collider = physics.createBoxCollider(size.X * scale.x, size.Y * scale.y, size.Z * scale.z, mtx, group, mask);
            }
            else if (shape == Shape.Sphere)
            {
                // The sphere radius uses the largest scale component, so scale (1, 3, 2) with
                // size.X 0.5 gives radius 1.5.
                collider = physics.createSphereCollider(size.X * Math.Max(Math.Max(scale.x, scale.y), scale.z), mtx, group, mask);
            }
            else if (shape == Shape.Capsule)
            {
                float radius;
                float height;
                calcCapsuleSize(out radius, out height, scale, size, axis);
                
                collider = physics.createCapsuleCollider(radius, height, mtx, group, mask, (int)axis);
            }

            return collider;
        }

        /// <summary>
        /// Forwards this part's own shape, size, mesh and axis to the static overload.
        /// </summary>
        public Collider createCollider(PhysicsBase physics, Matrix4 mtx, Vector3 scale, UInt16 group, UInt16 mask)
        {
            return createCollider(physics, mtx, scale, group, mask, shape, size, mesh, axis);
        }

        public static RigidBody createRigidBody(PhysicsBase physics, Matrix4 mtx, Vector3 scale, float mass, Boolean kinematic, UInt16 group, UInt16 mask,
                                                Shape shape, Microsoft.Xna.Framework.Vector3 size, ResourceHolder mesh, CapsuleAxis axis)
        {
            RigidBody rigidbody = null;

            if (shape == Shape.Mesh)
            {
                // For meshes size is not used: a zero vector and the unscaled scale go to the
                // factory.
                rigidbody = physics.createTriMeshRigidBody(mesh.getGuid(), new Vector3(0, 0, 0), mass, kinematic, mtx, scale, group, mask);
            }
            else if (shape == Shape.Box || shape == Shape.Vehicle)
            {
                rigidbody = physics.createBoxRigidBody(size.X * scale.x, size.Y * scale.y, size.Z * scale.z, mass, kinematic, mtx, group, mask);
            }
            else if (shape == Shape.Sphere)
            {
                rigidbody = physics.createSphereRigidBody(size.X * Math.Max(Math.Max(scale.x, scale.y), scale.z), mass, kinematic, mtx, group, mask);
            }
            else if (shape == Shape.Capsule)
            {
                float radius;
                float height;
                calcCapsuleSize(out radius, out height, scale, size, axis);

                rigidbody = physics.createCapsuleRigidBody(radius, height, mass, kinematic, mtx, group, mask, (int)axis);
            }

            return rigidbody;
        }

        /// <summary>
        /// Only RigidBody parts get a constraint, and only when obj already holds a rigid body
        /// under this name; otherwise it returns without doing anything.
        /// </summary>
        public void createSixDofConstraint(PhysicsObject obj, Vector3 scl)
        {
            if (type != Type.RigidBody)
                return;

            RigidBody rigidbody = obj.getRigidBody(name);

            if (rigidbody == null)
                return;

            // pivot is local to the body. It is scaled by scl, then taken through the body's world
            // matrix to give a world-space anchor.
            var PivotA = (rigidbody.getWorldMatrix() * Matrix4.scale(scl.x, scl.y, scl.z) * new Vector3(pivot.X, pivot.Y, pivot.Z)).getXYZ();

            float DEG_TO_RAD = MathHelper.Pi / 180.0f;
            // The angular limits are converted from degrees, so the default -180 and 180 become
            // -Pi and Pi.
            obj.addSixDofConstraint(parentname, name, PivotA, new Vector3(lowerSlideLimit.X, lowerSlideLimit.Y, lowerSlideLimit.Z),
                                                              new Vector3(upperSlideLimit.X, upperSlideLimit.Y, upperSlideLimit.Z),
                                                              new Vector3(lowerAngularLimit.X * DEG_TO_RAD, lowerAngularLimit.Y * DEG_TO_RAD, lowerAngularLimit.Z * DEG_TO_RAD),
                                                              new Vector3(upperAngularLimit.X * DEG_TO_RAD, upperAngularLimit.Y * DEG_TO_RAD, upperAngularLimit.Z * DEG_TO_RAD),
                                                              spring, stiffness, damping);
        }

        /// <summary>
        /// Forwards this part's own shape, size, mesh and axis to the static overload.
        /// </summary>
        public RigidBody createRigidBody(PhysicsBase physics, Matrix4 mtx, Vector3 scale, float mass, Boolean kinematic, UInt16 group, UInt16 mask)
        {
            return createRigidBody(physics, mtx, scale, mass, kinematic, group, mask, shape, size, mesh, axis);
        }

    }
}
