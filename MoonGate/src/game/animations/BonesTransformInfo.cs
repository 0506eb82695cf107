/*
 * Buffers bone transforms first in, first out. Each Add pushes a bone name, a vector and its
 * transform kind onto three parallel queues. Each Get removes one entry from all three, so the
 * queues stay aligned. Callers loop on HasNext before calling Get, and Clear empties the buffer
 * for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MoonGate.game.animations
{
    /// <summary>
    /// Tells how the Vector3 of a buffered entry is meant to be read.
    /// </summary>
    public enum TransformType
    {
        ROTATION,
        TRANSLATION,
        SCALE
    }

    public class BonesTransformInfo
    {
        private readonly Queue<string> bones;
        private readonly Queue<Vector3> transforms;
        private readonly Queue<TransformType> transfType;        

        public BonesTransformInfo()
        {
            // Each queue starts with room for 10 entries and grows beyond that as needed.
            bones = new Queue<string>(10);
            transforms = new Queue<Vector3>(10);
            transfType = new Queue<TransformType>(10);
        }

        public void Clear()
        {
            bones.Clear();
            transforms.Clear();
            transfType.Clear();
        }

        public void Add(string bone, Vector3 values, TransformType type)
        {
            bones.Enqueue(bone);
            transforms.Enqueue(values);
            transfType.Enqueue(type);
        }

        public bool HasNext()
        {
            return bones.Count != 0;
        }

        public void Get(ref string bone, ref Vector3 values, ref TransformType type)
        {
            // Reading from an empty buffer throws a general exception, so check HasNext first.
            if (transforms.Count > 0)
            {                
                bone = bones.Dequeue();
                values = transforms.Dequeue();                
                type = transfType.Dequeue();
            }
            else
            {
                throw new System.Exception("cosi je zle");
            }
        }

    }
}
