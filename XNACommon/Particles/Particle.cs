/*
 * Defines the record ParticleRenderer keeps for each slot in its fixed pool: position and
 * velocity, colour in 0 to 1, alpha in 0 to 255, size growth, age counters, friction and gravity.
 */
using System;
using Microsoft.Xna.Framework;

namespace XNACommon.Particles
{
    public enum ParticleTypes
    {
        Explosion = 0,
        Smoke,
        Bullet,
        Num
    }

    public struct particle
    {
        public bool active;
        public Vector3 pos;
        public Vector3 posdelta;
        public float r;
        public float g;
        public float b;
        public UInt32 rendercolor;
        public float size;
        public float sizedelta;
        public float maxsize;
        public float alpha;
        public float alphadelta;
        public int lifetime;
        public int lifeleft;
        public Vector3 colourDelta;
        public float row;
        public float col;
        public float lrFriction;
        public Vector3 mGravity;
    }
}
