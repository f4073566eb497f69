/////////////////////////////////////////////////////////////////////
//                FluidBox.cs
// -----------------------------
// Implements a fluid box.
/////////////////////////////////////////////////////////////////////
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.InGame.Particles;
using VectorLevel;
using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
    /// <summary>
    /// A fluid volume filling the bounding box of the path's first subpath. A static sensor box
    /// finds solid bodies inside it, damages them on a timer and reports them as in fluid. Bodies
    /// near the top push a row of spring-like surface vertices, which DrawLevel turns into a
    /// textured fill and a stroke strip. Bubbles can be spawned as well.
    /// </summary>
    public class FluidBox : GameObject
    {
        /// <summary>
        /// The amount of time between each application of the damage (in seconds).
        /// </summary>
        public const float sfDamageInterval = 0.5f;

        private Texture2D mFluidFillTex, mFluidStrokeTex, mFluidBubbleTex;
        private Emitter mBubbleEmitter;
        private bool mbHasBubble;

        /// <summary>
        /// Damage dealt on each tick; a value of zero or less disables damage and the ambient
        /// bubbles.
        /// </summary>
        private float mfDamageQty;
        /// <summary>
        /// Total seconds accumulated by Update, used to find when a damage tick falls.
        /// </summary>
        private float mfTime;
        private float mfDamageInterval;

        /// <summary>
        /// The number of surface segments, one per whole 50 pixels of width, rounded down. A
        /// 420-pixel-wide box gives 8 parts and 9 surface vertices.
        /// </summary>
        private int miPartCount;

        /// <summary>
        /// Each vertex has a wave force that acts as its velocity and a vertical offset from the
        /// top edge. All three arrays hold miPartCount + 1 entries.
        /// </summary>
        private float[] maVertexForces;
        private float[] maNewVertexForces;
        private float[] maVertexOffsets;

        private AABB mAABB;
        private Body mBody;

        private GraphicsDevice mGraphicsDevice;
        private VertexBuffer mFillVertexBuffer, mStrokeVertexBuffer;
        private IndexBuffer mFillIndexBuffer;
        /// <summary>
        /// The first half of each vertex array is the top row, one vertex per surface point. The
        /// second half is the matching bottom row.
        /// </summary>
        private VertexPositionColorTexture[] maFillVertices;
        private VertexPositionColorTexture[] maStrokeVertices;
        private int miFillVertexCount;
        private int miFillPrimitivesCount;

        /// <summary>
        /// Initializes a new instance of the FluidBox class.
        /// </summary>
        /// <param name="_gameInstance">The GameInstance to which this instance belongs.</param>
        /// <param name="_path">The Path used to create the object.</param>
        public FluidBox(GameInstance _gameInstance, Path _path, float _fDamageQty, float _fDamageInterval, string _strLook, bool _bHasBubble)
            : base(_gameInstance, _path)
        {
            mfDamageQty = _fDamageQty;
            mfDamageInterval = _fDamageInterval;
            mfTime = 0.0f;

            mAABB = mGameInstance.ComputeSubpathAABB(Path.Subpaths[0]);

            mFluidFillTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Level/" + _strLook + "Fill");
            mFluidStrokeTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Level/" + _strLook + "Stroke");

            mbHasBubble = _bHasBubble;

            if (mbHasBubble)
            {
                mFluidBubbleTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Level/" + _strLook + "Bubble");

                // The bubble behaviour is given a Y 25 pixels below the box's top edge
                // (lowerBound.Y is the top).
                mBubbleEmitter = new Emitter(
                    new BubbleBehavior(mAABB.lowerBound.Y + 25.0f),
                    mGameInstance, mFluidBubbleTex, 100);
            }

            BodyDef bodyDef = new BodyDef();
            bodyDef.type = BodyType.Static;
            // The box stores itself as user data so Update can tell which side of a contact is the
            // fluid.
            bodyDef.userData = this;
            bodyDef.position = mAABB.GetCenter() / GameInstance.PhysicsRatio;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            PolygonShape polygonShape = new PolygonShape();
            // SetAsBox takes half sizes, and the AABB extents are half sizes, so the sensor covers
            // the bounding box exactly.
            polygonShape.SetAsBox(mAABB.GetExtents().X / GameInstance.PhysicsRatio, mAABB.GetExtents().Y / GameInstance.PhysicsRatio);
            fixtureDef.shape = polygonShape;
            fixtureDef.isSensor = true;
            fixtureDef.friction = 5.0f;
            fixtureDef.restitution = 0.0f;

            mBody.CreateFixture(fixtureDef);

            mGraphicsDevice = mGameInstance.Game.GraphicsDevice;
            miPartCount = (int)((mAABB.GetExtents().X * 2.0f) / 50.0f);
            // There are two triangles per segment and two vertices (top and bottom) per surface
            // point.
            miFillPrimitivesCount = 2 * miPartCount;
            miFillVertexCount = 2 * (miPartCount + 1);

            maVertexForces = new float[miPartCount + 1];
            maNewVertexForces = new float[miPartCount + 1];
            maVertexOffsets = new float[miPartCount + 1];

            mFillVertexBuffer = new VertexBuffer(mGraphicsDevice, VertexPositionColorTexture.VertexDeclaration, miFillVertexCount, BufferUsage.WriteOnly);
            mStrokeVertexBuffer = new VertexBuffer(mGraphicsDevice, VertexPositionColorTexture.VertexDeclaration, miFillVertexCount, BufferUsage.WriteOnly);

            maFillVertices = new VertexPositionColorTexture[miFillVertexCount];
            maStrokeVertices = new VertexPositionColorTexture[miFillVertexCount];

            // Each segment i forms the triangles (bottom i, top i, top i+1) and (bottom i, top
            // i+1, bottom i+1). With 2 parts, top vertices are 0–2 and bottom vertices 3–5, so
            // segment 0 gives 3,0,1 and 3,1,4. The stroke uses the same layout, so it reuses these
            // indices.
            short[] indices = new short[miFillPrimitivesCount * 3];

            for (int i = 0; i < miFillPrimitivesCount / 2; i++)
            {
                indices[i * 6 + 1] = (short)(i);
                indices[i * 6 + 0] = (short)(miFillVertexCount / 2 + i);
                indices[i * 6 + 2] = (short)(i + 1);

                indices[i * 6 + 4] = (short)(i + 1);
                indices[i * 6 + 3] = (short)(miFillVertexCount / 2 + i);
                indices[i * 6 + 5] = (short)(miFillVertexCount / 2 + i + 1);
            }

            mFillIndexBuffer = new IndexBuffer(mGraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            mFillIndexBuffer.SetData<short>(indices);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            // A tick fires only on an update whose step crosses the middle of an interval. With a
            // 0.5 s interval the ticks fall at 0.25 s, 0.75 s and so on. A step longer than one
            // interval still gives at most one tick.
            bool bApplyEffect = false;
            if (mfTime % mfDamageInterval < mfDamageInterval / 2.0f && (mfTime + _fElapsedTime) % mfDamageInterval >= mfDamageInterval / 2.0f)
            {
                bApplyEffect = true;
            }
            mfTime += _fElapsedTime;


            for (ContactEdge contactEdge = mBody.GetContactList(); contactEdge != null; contactEdge = contactEdge.Next)
            {
                if (contactEdge.Contact.IsTouching())
                {
                    Body overlappingBody;
                    bool bIsSensor;

                    // The body whose user data is not this box is the overlapping one.
                    if (contactEdge.Contact.GetFixtureA().GetBody().GetUserData() != this)
                    {
                        overlappingBody = contactEdge.Contact.GetFixtureA().GetBody();
                        bIsSensor = contactEdge.Contact.GetFixtureA().IsSensor();
                    }
                    else
                    {
                        overlappingBody = contactEdge.Contact.GetFixtureB().GetBody();
                        bIsSensor = contactEdge.Contact.GetFixtureB().IsSensor();
                    }

                    // Sensor fixtures never damage, splash, spawn bubbles or get notified.
                    if (!bIsSensor)
                    {
                        GameObject overlappingObject = overlappingBody.GetUserData() as GameObject;
                        if (overlappingObject != null && mfDamageQty > 0.0f)
                        {
                            if (bApplyEffect)
                            {
                                overlappingObject.Damage(mfDamageQty, true);
                            }
                        }

                        if (overlappingBody.Position.Y < (mAABB.lowerBound.Y + 100.0f) / GameInstance.PhysicsRatio)
                        {
                            // The body's pixel X becomes a fraction of the box width, scaled by
                            // the part count and truncated, then clamped to 0..miPartCount. In a
                            // box spanning 0–400 with 8 parts, x = 130 gives 2.6, so index 2.
                            int iIndex = Math.Max(0, Math.Min(miPartCount, (int)((overlappingBody.Position.X * GameInstance.PhysicsRatio - mAABB.lowerBound.X) / (mAABB.upperBound.X - mAABB.lowerBound.X) * miPartCount)));
                            float fLinearSpeed = Math.Max(0.0f, overlappingBody.GetLinearVelocity().Length());

                            // The push falls off across five vertices: full speed at the index,
                            // half at ±1 and a third at ±2. At the ends the clamped indices land
                            // on the edge vertex again. For index 0, vertex 0 receives speed +
                            // half + third.
                            maVertexForces[iIndex] += fLinearSpeed;
                            maVertexForces[Math.Max(0, iIndex - 1)] += (fLinearSpeed / 2.0f);
                            maVertexForces[Math.Min(miPartCount, iIndex + 1)] += (fLinearSpeed / 2.0f);
                            maVertexForces[Math.Max(0, iIndex - 2)] += (fLinearSpeed / 3.0f);
                            maVertexForces[Math.Min(miPartCount, iIndex + 2)] += (fLinearSpeed / 3.0f);
                        }

                        if (mbHasBubble)
                        {
                            // Bubbles appear at the body's X, no higher than 25 pixels below the
                            // top. The count is the speed in pixels per second divided by 300,
                            // capped at 5, so 900 px/s gives 3.
                            mBubbleEmitter.SpawnParticles(
                                new Vector2(
                                overlappingBody.Position.X * GameInstance.PhysicsRatio,
                                Math.Max(mAABB.lowerBound.Y + 25.0f, overlappingBody.Position.Y * GameInstance.PhysicsRatio)
                                ),
                                Math.Min(5, (int)(overlappingBody.GetLinearVelocity().Length() * GameInstance.PhysicsRatio / 300.0f)));
                        }
                        
                        if (overlappingObject != null)
                        {
                            // This notification is sent on every update the body touches, not only
                            // on damage ticks.
                            overlappingObject.NotifyInFluid(this);
                        }
                    }
                }
            }

            // The new forces go into a separate array so every vertex reads its neighbours' old
            // values. Each force blends from itself toward the average of its neighbours at rate
            // 20 × dt. An end vertex uses itself in place of its missing neighbour.
            for (int i = 0; i < miPartCount + 1; i++)
            {
                float fLeftVertexForce = maVertexForces[i > 0 ? i - 1 : i];
                float fRightVertexForce = maVertexForces[i < miPartCount ? i + 1 : i];

                maNewVertexForces[i] = MathHelper.Lerp(maVertexForces[i] * 2.0f, fLeftVertexForce + fRightVertexForce, _fElapsedTime * 20.0f) / 2.0f;
            }

            // Spring step: the force moves the offset, then a restoring term of twice the offset
            // is taken off the force. Finally the force is eased toward 80% of itself by dt, which
            // at 60 fps is about a 0.33% loss per update.
            for (int i = 0; i < miPartCount + 1; i++)
            {
                maVertexForces[i] = maNewVertexForces[i];
                maVertexOffsets[i] += maVertexForces[i] * _fElapsedTime;
                maVertexForces[i] -= maVertexOffsets[i] * 2.0f;
                maVertexForces[i] = MathHelper.Lerp(maVertexForces[i], maVertexForces[i] * 0.8f, _fElapsedTime);
            }

            if (mbHasBubble)
            {
                // About 10% of updates, and only for damaging fluid, spawn 0–2 bubbles at the
                // bottom edge. They start at a random X kept 50 pixels in from each side.
                if (mGameInstance.Random.Next(100) < 10 && mfDamageQty > 0.0f)
                {
                    mBubbleEmitter.SpawnParticles(
                        new Vector2(mAABB.lowerBound.X + 50.0f + (float)mGameInstance.Random.NextDouble() *
                            (mAABB.upperBound.X - mAABB.lowerBound.X - 100.0f),
                        mAABB.upperBound.Y), mGameInstance.Random.Next(3));

                }

                mBubbleEmitter.Update(_fElapsedTime);
            }
        }

        /// <summary>
        /// Draws the level part of this instance.
        /// </summary>
        public override void DrawLevel()
        {
            // The fill texture coordinates are world pixels divided by 200, so wrap sampling tiles
            // the texture every 200 pixels. Clamp sampling is restored at the end.
            mGameInstance.Game.GraphicsDevice.SamplerStates[0] = mGameInstance.WrapSamplerState;

            mGameInstance.LevelRenderer.Effect.Texture = mFluidFillTex;
            mGameInstance.LevelRenderer.Effect.CurrentTechnique.Passes[0].Apply();

            // The stroke is a 60-pixel band centred on the moving surface line.
            float fStrokeSize = 60.0f;
            for (int i = 0; i < miFillVertexCount / 2; i++)
            {
                // Vertices are evenly spaced across the width. A positive offset moves the surface
                // point down from the top edge.
                float fVertexX = MathHelper.Lerp(mAABB.lowerBound.X, mAABB.upperBound.X, (float)i / miPartCount);
                float fVertexY = mAABB.lowerBound.Y + maVertexOffsets[i];

                // The top texture coordinate uses the fixed top edge, not the moving Y, so the
                // fill texture does not follow the waves.
                maFillVertices[i] = new VertexPositionColorTexture(
                        new Vector3(fVertexX, fVertexY, 0.0f), Color.White, new Vector2(fVertexX, mAABB.lowerBound.Y) / 200.0f);
                maFillVertices[miFillVertexCount / 2 + i] = new VertexPositionColorTexture(
                        new Vector3(fVertexX, mAABB.upperBound.Y, 0.0f), Color.White, new Vector2(fVertexX, mAABB.upperBound.Y) / 200.0f);

                maStrokeVertices[i] = new VertexPositionColorTexture(
                        new Vector3(fVertexX, fVertexY - fStrokeSize / 2.0f, 0.0f), Color.White, new Vector2(fVertexX, 0.0f));
                maStrokeVertices[miFillVertexCount / 2 + i] = new VertexPositionColorTexture(
                        new Vector3(fVertexX, fVertexY + fStrokeSize / 2.0f, 0.0f), Color.White, new Vector2(fVertexX, 1.0f));
            }

            // Both buffers are rewritten on every draw because the offsets change each update.
            mFillVertexBuffer.SetData<VertexPositionColorTexture>(maFillVertices);
            mStrokeVertexBuffer.SetData<VertexPositionColorTexture>(maStrokeVertices);

            mGraphicsDevice.Indices = mFillIndexBuffer;
            
            mGraphicsDevice.SetVertexBuffer(mFillVertexBuffer);
            mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, miFillVertexCount, 0, miFillPrimitivesCount);

            mGameInstance.LevelRenderer.Effect.Texture = mFluidStrokeTex;
            mGameInstance.LevelRenderer.Effect.CurrentTechnique.Passes[0].Apply();

            mGraphicsDevice.SetVertexBuffer(mStrokeVertexBuffer);
            mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, miFillVertexCount, 0, miFillPrimitivesCount);

            // The pass is applied again after restoring clamp sampling, so later level drawing
            // does not inherit wrapping.
            mGameInstance.Game.GraphicsDevice.SamplerStates[0] = mGameInstance.ClampSamplerState;
            mGameInstance.LevelRenderer.Effect.CurrentTechnique.Passes[0].Apply();

            if (mbHasBubble)
            {
                // Bubbles are drawn last so they appear over the fluid.
                mBubbleEmitter.Draw();
            }
        }
    }
}
