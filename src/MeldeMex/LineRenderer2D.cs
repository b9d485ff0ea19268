/*
 * Draws a thick textured 2D polyline in screen pixels with immediate-mode GL. Each segment is a
 * quad whose edges are pushed half the width along per-point normals. calculateData precomputes a
 * normal and a U texture coordinate for every point, and render then emits all segments as one
 * triangle strip in Strip, Lines or Loop mode. The point array is kept by reference, so callers
 * can move its points and call updatePoints to recompute.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
    public class LineRenderer2D
    {
        private float mLineWidth = 10;
        private float mTexCoordOffset;
        Vector2[] mPoints;
        Vector2[] mNormals;
        float[] mTexCoords;
        private Material mMaterial;
        LineRenderMode mRenderMode;

        /// <summary>
        /// Fewer than two points throws, since the first and last normals each need a neighbouring
        /// point.
        /// </summary>
        public LineRenderer2D(Vector2[] points, float width, Material material, LineRenderMode renderMode = LineRenderMode.Strip)
        {
            if(points.Length < 2)
            {
                throw new Exception("You need at least 2 points to draw a line");
            }

            mPoints = points;
            mLineWidth = width;
            mMaterial = material;
            mRenderMode = renderMode;
            calculateData();
        }

        /// <summary>
        /// All segments go into one triangle strip. In Strip and Loop mode, a segment's end pair
        /// equals the next segment's start pair, so the repeated vertices only form zero-area
        /// triangles at the joins.
        /// </summary>
        public void render()
        {            
            beginDrawLine();
            switch(mRenderMode)
            {
                case LineRenderMode.Strip:
                    {
                        int numPoints = mPoints.Length - 1;
                        for(int i = 0; i < numPoints; ++i)
                        {
                            drawSegment(mPoints[i], mPoints[i + 1], mNormals[i], mNormals[i + 1], mTexCoords[i], mTexCoords[i + 1], mLineWidth);
                        }
                        break;
                    }
                case LineRenderMode.Lines:
                    {
                        int numPoints = mPoints.Length - 1;
                        for(int i = 0; i < numPoints; ++i)
                        {
                            // Lines mode ignores the precomputed normals and uses each segment's
                            // own perpendicular, so every quad keeps full width without joining
                            // its neighbours at a shared edge.
                            Vector2 delta = (mPoints[i + 1] - mPoints[i]).normalized;
                            Vector2 normal = new Vector2(-delta.y, delta.x);
                            drawSegment(mPoints[i], mPoints[i + 1], normal, normal, mTexCoords[i], mTexCoords[i + 1], mLineWidth);
                        }
                        break;
                    }

                case LineRenderMode.Loop:
                    int numPointsLoop = mPoints.Length;
                    for(int i = 0; i < numPointsLoop - 1; ++i)
                    {
                        drawSegment(mPoints[i], mPoints[(i + 1) % numPointsLoop], mNormals[i], mNormals[(i + 1) % numPointsLoop], mTexCoords[i], mTexCoords[(i + 1) % numPointsLoop], mLineWidth);
                    }

                    int lastIndex = numPointsLoop - 1;
                    // The closing segment ends at the first coordinate plus 1 rather than at the
                    // first coordinate itself, so the texture keeps running forward instead of
                    // rewinding: with four points it goes from 0.75 to 1.
                    drawSegment(mPoints[lastIndex], mPoints[0], mNormals[lastIndex], mNormals[0], mTexCoords[lastIndex], mTexCoords[0] + 1, mLineWidth);
                    break;
            }            
            endDrawLine();
        }

        /// <summary>
        /// Each normal is the direction rotated 90 degrees, (-y, x). Interior points use the
        /// direction from the previous to the next point, so neighbouring quads share an edge that
        /// bends at the join, and Loop wraps these neighbours around the ends.
        /// </summary>
        private void calculateData()
        {
            switch(mRenderMode)
            {
                case LineRenderMode.Strip:
                case LineRenderMode.Lines:
                {
                    mNormals = new Vector2[mPoints.Length];
                    mTexCoords = new float[mPoints.Length];
                    Vector2 firstDelta = (mPoints[1] - mPoints[0]).normalized;
                    mNormals[0] = new Vector2(-firstDelta.y, firstDelta.x);
                    mTexCoords[0] = mTexCoordOffset;
                    int numPoints = mPoints.Length - 1;
                    for(int i = 1; i < numPoints; ++i)
                    {
                        Vector2 past = mPoints[i - 1];
                        Vector2 future = mPoints[i + 1];
                        Vector2 delta = (future - past).normalized;
                        mNormals[i] = new Vector2(-delta.y, delta.x);
                        // Strip and Lines divide by the segment count, so with offset 0 and three
                        // points U is 0, 0.5 and 1.
                        mTexCoords[i] = mTexCoordOffset + (float)i / numPoints;
                    }

                    int lastIndex = mPoints.Length - 1;
                    Vector2 lastDelta = (mPoints[lastIndex] - mPoints[lastIndex - 1]).normalized;
                    mNormals[lastIndex] = new Vector2(-lastDelta.y, lastDelta.x);
                    // The last point gets offset+1, so the final segment's texture continues
                    // forwards like the others.
                    mTexCoords[lastIndex] = mTexCoordOffset + 1;
                    break;
                }
                case LineRenderMode.Loop:
                {
                    mNormals = new Vector2[mPoints.Length];
                    mTexCoords = new float[mPoints.Length];
                    int numPoints = mPoints.Length;
                    for(int i = 0; i < numPoints; ++i)
                    {
                        Vector2 past = mPoints[(i + numPoints - 1) % numPoints];
                        Vector2 future = mPoints[(i + 1) % numPoints];
                        Vector2 delta = (future - past).normalized;
                        mNormals[i] = new Vector2(-delta.y, delta.x);
                        // Loop divides by the point count, leaving the last unit for the closing
                        // segment: four points give 0, 0.25, 0.5 and 0.75.
                        mTexCoords[i] = mTexCoordOffset + (float)i / numPoints;
                    }
                    break;
                }
            }
        }

        public void updatePoints()
        {
            calculateData();
        }

        /// <summary>
        /// Takes effect only after the next updatePoints, because calculateData bakes the offset
        /// into mTexCoords.
        /// </summary>
        public void setTexCoordOffset(float texCoordOffset)
        {
            this.mTexCoordOffset = texCoordOffset;
        }
        /// <summary>
        /// Uses the material's first pass and a pixel matrix, so points are screen pixels with the
        /// origin at the bottom left. The pushed matrix is restored in endDrawLine.
        /// </summary>
        private void beginDrawLine()
        {
            mMaterial.SetPass(0);
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Begin(GL.TRIANGLE_STRIP);
        }

        private void endDrawLine()
        {
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Emits four vertices: a pair across point a, then a pair across point b, each half the
        /// width to either side. V is 0 on the negative-normal side and 1 on the positive side.
        /// </summary>
        private void drawSegment(Vector2 a, Vector2 b, Vector2 normalA, Vector2 normalB, float texCoordA, float texCoordB, float size)
        {
            float halfSize = size * 0.5f;

            Vector2 posA0 = a - normalA * halfSize;
            Vector2 posA1 = a + normalA * halfSize;
            GL.TexCoord(new Vector2(texCoordA, 0f));
            GL.Vertex(posA0);
            GL.TexCoord(new Vector2(texCoordA, 1f));
            GL.Vertex(posA1);

            Vector2 posB0 = b - normalB * halfSize;
            Vector2 posB1 = b + normalB * halfSize;
            GL.TexCoord(new Vector2(texCoordB, 0f));
            GL.Vertex(posB0);
            GL.TexCoord(new Vector2(texCoordB, 1f));
            GL.Vertex(posB1);
        }
    }
}
