/*
 * Holds one recorded AR route: per-frame camera positions and rotations, per-frame visibility and
 * ambient spherical harmonics, per-segment projection parameters, and keyed light rotations and
 * shadow intensities. LoadData converts a serializable ARRouteData into Unity types and then
 * derives a smoothed copy of the camera path and heading rotations from it, so
 * CreateFilteredCameraPositions must run before CreateTrajectoryOrientations. Per-frame getters
 * take a fractional frame, clamp it to the recorded range and blend the two neighbouring samples.
 * Light and shadow getters instead search sorted key positions and blend between the bracketing
 * keys. ToARRouteData converts back, and spherical harmonics are flattened to 27 floats each in
 * both directions.
 */
using System;
using System.Linq;
using PeldaRia.Maths;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.AR
{
    public class ARRoute
    {
        /// <summary>
        /// Visibility is stored as integers per frame, so fractional frames return a blend between
        /// neighbouring values.
        /// </summary>
        public int[] Visibility { get; set; }
        /// <summary>
        /// Smoothed copy of CameraPositions, filled by CreateFilteredCameraPositions and read when
        /// GetCameraPosition is called with filtered set.
        /// </summary>
        public Vector3[] filteredCameraPositions;
        /// <summary>
        /// Heading per frame derived from filteredCameraPositions; stays null until
        /// CreateTrajectoryOrientations runs.
        /// </summary>
        public Quaternion[] trajectoryOrientation;
        public Vector3[] CameraPositions { get; set; }
        public Quaternion[] CameraRotations { get; set; }
        public float[] LightRotationFrames { get; set; }
        public Quaternion[] LightRotations { get; set; }
        public float[] ShadowIntensityFrames { get; set; }
        public float[] ShadowIntensities { get; set; }
        public SphericalHarmonicsL2[] SphericalHarmonics { get; set; }
        public int[] SlamSegments { get; set; }
        public CameraProjectionParameters[] CameraProjectionParameters { get; set; }
        public bool LeftHanded { get; set; }
        public int VideoFrameOffset { get; set; }
        public float CameraHeight { get; set; }

        /// <summary>
        /// Frame count comes from CameraPositions, so the frame-clamping getters treat it as the
        /// route length.
        /// </summary>
        public int FrameCount => CameraPositions.Length;

        public float RiderScale { get; set; } = 1;

        /// <summary>
        /// Uses the same lerp scheme as GetCameraPosition; null or empty data yields 0.
        /// </summary>
        public float GetVisibility(float frame)
        {
            if (Visibility == null || Visibility.Length == 0)
            {
                return 0f;
            }

            // Ceiling picks the upper sample: for frame 2.3, lframe is 3 and t is 0.3, blending
            // indices 2 and 3. A whole frame such as 2.0 gives lframe 2 and t 1, landing exactly
            // on index 2.
            int lframe = (int)Math.Ceiling(frame);

            if (lframe <= 0)
            {
                return Visibility[0];
            }

            if (lframe >= Visibility.Length)
            {
                return Visibility[Visibility.Length - 1];
            }

            // remap to range 1 .. Visibility-1
            float t = frame - (lframe - 1);

            return UnityEngine.Mathf.Lerp(Visibility[lframe - 1], Visibility[lframe], t);
        }

        /// <summary>
        /// Interpolates linearly between the two samples around a fractional frame and clamps
        /// outside the range. filteredCameraPositions has the same length as CameraPositions once
        /// LoadData has run, so FrameCount bounds both arrays.
        /// </summary>
        public Vector3 GetCameraPosition(float frame, bool filtered = false)
        {
            int lframe = (int)Math.Ceiling(frame);

            if (lframe <= 0)
            {
                return filtered == false
                     ? CameraPositions[0]
                     : filteredCameraPositions[0];
            }

            if (lframe >= FrameCount)
            {
                return filtered == false
                    ? CameraPositions[CameraPositions.Length - 1]
                    : filteredCameraPositions[filteredCameraPositions.Length - 1];
            }

            // remap to range 1 .. frameCount-1
            float t = frame - (lframe - 1);

            if (filtered == false)
            {
                return Vector3.Lerp(CameraPositions[lframe - 1], CameraPositions[lframe], t);
            }

            return Vector3.Lerp(filteredCameraPositions[lframe - 1], filteredCameraPositions[lframe], t);
        }

        public Quaternion GetCameraRotation(float frame)
        {
            int lframe = (int)Math.Ceiling(frame);

            if (lframe <= 0)
            {
                return CameraRotations[0];
            }

            if (lframe >= FrameCount)
            {
                return CameraRotations[CameraRotations.Length - 1];
            }

            // remap to range 1 .. frameCount-1
            float t = frame - (lframe - 1);
            // Slerp keeps the blend a unit rotation, whereas a component lerp would need
            // renormalising.
            return Quaternion.Slerp(CameraRotations[lframe - 1], CameraRotations[lframe], t);
        }

        /// <summary>
        /// Returns the index of the last segment whose start frame is not greater than frame,
        /// assuming ascending starts. For starts {0, 100, 250}, frame 150 returns 1, and frame 300
        /// returns 2. A frame before the first start, or an empty array, gives -1.
        /// </summary>
        public int GetSlamSegmentIndex(float frame)
        {
            for (int c = 0; c < SlamSegments.Length; ++c)
            {
                if (SlamSegments[c] > frame)
                {
                    return c - 1;
                }
            }

            return SlamSegments.Length - 1;
        }

        public CameraProjectionParameters GetCameraProjectionParameters(float frame)
        {
            int slamSegmentIndex = GetSlamSegmentIndex(frame);
            // Clamps the segment index into the parameter array, so -1 maps to the first entry.
            slamSegmentIndex =
                UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(0, slamSegmentIndex), CameraProjectionParameters.Length - 1);
            return CameraProjectionParameters[slamSegmentIndex];
        }

        public void SetCameraTransform(float frame, Transform transform, Vector3 translation, Quaternion rotation)
        {
            transform.position = GetCameraPosition(frame) + translation;
            // The extra rotation is multiplied on the right, so it applies in the camera's local
            // frame after the route rotation.
            transform.rotation = GetCameraRotation(frame) * rotation;
        }

        public void SetCameraTransform(float frame, Transform transform)
        {
            SetCameraTransform(frame, transform, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// An alpha of 0 marks the parameters as unusable, and the camera keeps its current
        /// projection matrix. Otherwise cx or cy is adjusted so cx/cy matches the screen aspect.
        /// </summary>
        public void SetCameraProjection(float frame, Camera camera, bool fitInside = false)
        {
            var p = GetCameraProjectionParameters(frame);

            if (p.alpha != 0)
            {
                float slamScreenRatio = p.cx / p.cy;
                float screenRatio = (float)Screen.width / Screen.height;

                float cx = p.cx;
                float cy = p.cy;

                // fitInside enlarges one denominator, which widens the view so the whole recorded
                // frame fits. The other branch shrinks one, which narrows the view so the screen
                // is filled. With cx 960, cy 540 on a 4:3 screen, fitInside raises cy to 720,
                // while the else branch lowers cx to 720.
                if (fitInside)
                {
                    if (screenRatio > slamScreenRatio)
                    {
                        cx = cy * screenRatio;
                    }

                    if (screenRatio < slamScreenRatio)
                    {
                        cy = cx * 1 / screenRatio;
                    }
                }
                else
                {
                    if (screenRatio < slamScreenRatio)
                    {
                        cx = cy * screenRatio;
                    }

                    if (screenRatio > slamScreenRatio)
                    {
                        cy = cx * 1 / screenRatio;
                    }
                }

                camera.projectionMatrix =
                    GetCameraProjectionMatrix(p.alpha, p.beta, cx, cy, camera.nearClipPlane, camera.farClipPlane);
            }
        }
        
        /// <summary>
        /// Builds an OpenGL-style perspective matrix, with scales alpha/cx and beta/cy and no
        /// off-centre terms. A and B map view depth -near to NDC -1 and -far to +1, and the last
        /// row sets w to -z.
        /// </summary>
        private Matrix4x4 GetCameraProjectionMatrix(float alpha, float beta, float cx, float cy, float nearClipPlane,
                                     float farClipPlane)
        {
            Matrix4x4 matrix = new Matrix4x4();

            float A = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
            float B = -2 * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);

            matrix.SetRow(0, new Vector4(alpha / cx, 0, 0, 0));
            matrix.SetRow(1, new Vector4(0, beta / cy, 0, 0));
            matrix.SetRow(2, new Vector4(0, 0, A, B));
            matrix.SetRow(3, new Vector4(0, 0, -1, 0));

            return matrix;
        }

        public ARRoute(ARRouteData data)
        {
            LoadData(data);
        }

        /// <summary>
        /// Leaves every array unset, so the caller must assign data before any getter runs.
        /// </summary>
        public ARRoute()
        {
        }

        /// <summary>
        /// Runs three in-place passes of a three-point average over a copy of the positions,
        /// keeping both endpoints fixed. Each point already uses its smoothed left neighbour: for x
        /// values 0,0,3,0,0, the first pass gives 0,1,1.33,0.44,0. With fewer than three points the
        /// copy is returned unchanged.
        /// </summary>
        public void CreateFilteredCameraPositions()
        {
            Vector3[] result = new Vector3[CameraPositions.Length];

            for (int i = 0; i < CameraPositions.Length; i++)
            {
                result[i] = CameraPositions[i];
            }

            for (int iteration = 0; iteration < 3; iteration++)
            {
                for (int i = 1; i < result.Length - 1; i++)
                {
                    result[i] = (result[i - 1] + result[i] + result[i + 1]) / 3;
                }
            }

            filteredCameraPositions = result;
        }

        /// <summary>
        /// Each inner heading looks along the central difference from the previous to the next
        /// smoothed position, with world up as the up vector. The two end entries copy their
        /// neighbour. This reads filteredCameraPositions, so it must run after
        /// CreateFilteredCameraPositions.
        /// </summary>
        public void CreateTrajectoryOrientations()
        {
            Quaternion[] result = new Quaternion[filteredCameraPositions.Length];
            for (int i = 1; i < filteredCameraPositions.Length - 1; i++)
            {
                var camDirDiff = filteredCameraPositions[i + 1] -
                                 filteredCameraPositions[i - 1];

                result[i] = Quaternion.LookRotation(camDirDiff, Vector3.up);
            }

            result[0] = result[1];
            result[filteredCameraPositions.Length - 1] = result[filteredCameraPositions.Length - 2];

            trajectoryOrientation = result;
        }

        public Quaternion GetTrajectoryOrientation(float frame)
        {
            // Clamps frame to [0, FrameCount] before the usual ceiling-and-slerp lookup.
            frame = Mathf.Clamp(frame, 0, FrameCount);

            int lframe = (int)Math.Ceiling(frame);
            if (lframe <= 0)
            {
                return trajectoryOrientation[0];
            }

            if (lframe >= FrameCount)
            {
                return trajectoryOrientation[trajectoryOrientation.Length - 1];
            }

            // remap to range 1 .. frameCount-1
            float t = frame - (lframe - 1);
            return Quaternion.Slerp(trajectoryOrientation[lframe - 1], trajectoryOrientation[lframe], t);
        }

        /// <summary>
        /// Keyed by distance through LightRotationFrames, not by per-frame index. With no rotations
        /// it returns Euler(90,0,0), whose forward vector points straight down.
        /// </summary>
        public Quaternion GetLightDirection(float distance)
        {
            if (LightRotations == null || LightRotations.Length == 0)
            {
                return Quaternion.Euler(new Vector3(90f, 0, 0));
            }

            int lightRotationPositionBeforeIndex = 0;
            // Scans every key and keeps the last one below distance. With ascending keys, that is
            // the start of the bracketing interval, and it stays 0 when distance is at or before
            // the first key.
            for (int c = 0; c < LightRotationFrames.Length; ++c)
            {
                if (LightRotationFrames[c] < distance)
                {
                    lightRotationPositionBeforeIndex = c;
                }
            }

            if (lightRotationPositionBeforeIndex + 1 == LightRotations.Length)
            {
                return LightRotations[LightRotations.Length - 1];
            }


            float leftBound = LightRotationFrames[lightRotationPositionBeforeIndex];
            float rightBound = LightRotationFrames[lightRotationPositionBeforeIndex + 1];

            // InverseLerp clamps to [0,1], so distances before the first key hold the first
            // rotation. For keys {0,100,200} and distance 150, the bracket index is 1 and t is
            // 0.5.
            float t = UnityEngine.Mathf.InverseLerp(leftBound, rightBound, distance);

            Quaternion left = LightRotations[lightRotationPositionBeforeIndex];
            Quaternion right = LightRotations[lightRotationPositionBeforeIndex + 1];

            return Quaternion.Slerp(left, right, t);
        }

        /// <summary>
        /// Same key search and blending as GetLightDirection, applied to scalar shadow strength;
        /// with no data the intensity is 1.
        /// </summary>
        public float GetShadowIntensity(float distance)
        {
            if (ShadowIntensities == null || ShadowIntensities.Length == 0)
            {
                return 1f;
            }

            int shadowIntensityPositionBeforeIndex = 0;
            for (int c = 0; c < ShadowIntensityFrames.Length; ++c)
            {
                if (ShadowIntensityFrames[c] < distance)
                {
                    shadowIntensityPositionBeforeIndex = c;
                }
            }

            if (shadowIntensityPositionBeforeIndex + 1 == ShadowIntensities.Length)
            {
                return ShadowIntensities[ShadowIntensities.Length - 1];
            }


            float leftBound = ShadowIntensityFrames[shadowIntensityPositionBeforeIndex];
            float rightBound = ShadowIntensityFrames[shadowIntensityPositionBeforeIndex + 1];

            float t = UnityEngine.Mathf.InverseLerp(leftBound, rightBound, distance);

            float left = ShadowIntensities[shadowIntensityPositionBeforeIndex];
            float right = ShadowIntensities[shadowIntensityPositionBeforeIndex + 1];

            return UnityEngine.Mathf.Lerp(left, right, t);
        }

        public void LoadData(ARRouteData data)
        {
            Visibility = data.Visibility;
            // A VideoFrameOffsetMac of -1 means unset, so the plain VideoFrameOffset is used
            // instead.
            VideoFrameOffset = data.VideoFrameOffsetMac != -1 ? data.VideoFrameOffsetMac : data.VideoFrameOffset;
            LeftHanded = data.LeftHanded;
            SlamSegments = data.SlamSegments;
            CameraHeight = data.CameraHeight;
            // A stored scale of 0 is treated as missing and replaced by 1.
            RiderScale = data.RiderScale != 0 ? data.RiderScale : 1f;

            CameraPositions = data.CameraPositions.Select((x) => { return x.ToUnityVector(); }).ToArray();
            CameraProjectionParameters = data.CameraProjectionParameters;
            // Stored rotations are Euler angles in degrees, converted to quaternions here.
            CameraRotations = data.CameraRotations.Select((x) => { return Quaternion.Euler(x.ToUnityVector()); })
                                  .ToArray();

            // Missing light keys become empty arrays, which makes GetLightDirection fall back to
            // its straight-down default.
            if (data.LightRotationFrames == null || data.LightRotationFrames.Length == 0)
            {
                LightRotationFrames = new float[0];
                LightRotations = new Quaternion[0];
            }
            else
            {
                LightRotations = data.LightRotations.Select((x) => { return Quaternion.Euler(x.ToUnityVector()); })
                                     .ToArray();
                LightRotationFrames = data.LightRotationFrames;
            }

            if (data.ShadowIntensityFrames == null || data.ShadowIntensityFrames.Length == 0)
            {
                ShadowIntensityFrames = new float[0];
                ShadowIntensities = new float[0];
            }
            else
            {
                ShadowIntensities = data.ShadowIntensities;
                ShadowIntensityFrames = data.ShadowIntensityFrames;
            }

            SphericalHarmonics = LoadSphericalHarmonics(data.SphericalHarmonics);

            // Both derived arrays depend on CameraPositions, so they are rebuilt after every load,
            // smoothing first.
            CreateFilteredCameraPositions();
            CreateTrajectoryOrientations();
        }

        /// <summary>
        /// Inverse of LoadData. VideoFrameOffsetMac is not assigned, so it keeps its -1 default and
        /// a reload reads VideoFrameOffset. Rotations are written as eulerAngles, which describe
        /// the same rotation but need not equal the originally loaded angles.
        /// </summary>
        public ARRouteData ToARRouteData()
        {
            var res = new ARRouteData();

            res.Visibility = Visibility;
            res.VideoFrameOffset = VideoFrameOffset;
            res.LeftHanded = LeftHanded;
            res.SlamSegments = SlamSegments;
            res.CameraHeight = CameraHeight;
            res.RiderScale = RiderScale != 0 ? RiderScale : 1f;
            res.CameraPositions = CameraPositions.Select((x) => { return new VectorData(x); }).ToArray();
            res.CameraProjectionParameters = CameraProjectionParameters;
            res.CameraRotations = CameraRotations.Select((x) => { return new VectorData(x.eulerAngles); }).ToArray();

            if (LightRotationFrames == null || LightRotationFrames.Length == 0)
            {
                res.LightRotationFrames = new float[0];
                res.LightRotations = new Quaternion[0].Select((x) => { return new VectorData(x.eulerAngles); }).ToArray();
            }
            else
            {
                res.LightRotations = LightRotations.Select((x) => { return new VectorData(x.eulerAngles); }).ToArray();
                res.LightRotationFrames = LightRotationFrames;
            }

            if (ShadowIntensityFrames == null || ShadowIntensityFrames.Length == 0)
            {
                // Empty shadow data is written as a single key at 0 with intensity 1, which reads
                // back to the same result as the empty default.
                res.ShadowIntensityFrames = new float[] { 0 };
                res.ShadowIntensities = new float[] { 1f };
            }
            else
            {
                res.ShadowIntensities = ShadowIntensities;
                res.ShadowIntensityFrames = ShadowIntensityFrames;
            }

            res.SphericalHarmonics = StoreSphericalHarmonics(SphericalHarmonics);

            return res;
        }

        /// <summary>
        /// Each 27-float block holds 3 colour channels of 9 coefficients, channel-major, matching
        /// the loop order in StoreSphericalHarmonics. Null or empty input returns null, and a
        /// length that is not a multiple of 27 throws.
        /// </summary>
        private SphericalHarmonicsL2[] LoadSphericalHarmonics(float[] coefficients)
        {
            if (coefficients == null || coefficients.Length == 0)
            {
                return null;
            }

            if (coefficients.Length % 27 != 0)
            {
                throw new ArgumentException("An array of SH coefficients must be divisible by 27.");
            }

            int index = 0;
            SphericalHarmonicsL2[] result = new SphericalHarmonicsL2[coefficients.Length / 27];

            for (int i = 0; i < coefficients.Length / 27; i++)
            {
                for (int c = 0; c < 3; c++)
                {
                    for (int j = 0; j < 9; j++)
                    {
                        // Writing through result[i] changes the array element in place, because an
                        // array element of a struct type is a variable, not a copy.
                        result[i][c, j] = coefficients[index++];
                    }
                }
            }
            return result;
        }

        private float[] StoreSphericalHarmonics(SphericalHarmonicsL2[] sphericalHarmonics)
        {
            if (sphericalHarmonics == null || sphericalHarmonics.Length == 0)
            {
                return null;
            }

            int index = 0;
            float[] result = new float[sphericalHarmonics.Length * 27];

            for (int i = 0; i < sphericalHarmonics.Length; i++)
            {
                for (int c = 0; c < 3; c++)
                {
                    for (int j = 0; j < 9; j++)
                    {
                        result[index++] = sphericalHarmonics[i][c, j];
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Serializable form of a route, with rotations as Euler angles and spherical harmonics as a
    /// flat float array.
    /// </summary>
    [Serializable]
    public class ARRouteData
    {
        public int[] Visibility;
        public VectorData[] CameraPositions;
        public VectorData[] CameraRotations;
        public float[] LightRotationFrames;
        public VectorData[] LightRotations;
        public float[] ShadowIntensityFrames;
        public float[] ShadowIntensities;
        public float[] SphericalHarmonics;
        public int[] SlamSegments;
        public CameraProjectionParameters[] CameraProjectionParameters;
        public bool LeftHanded;
        public int VideoFrameOffset;
        /// <summary>
        /// -1 is the unset marker checked by ARRoute.LoadData.
        /// </summary>
        public int VideoFrameOffsetMac = -1;
        public float CameraHeight;
        public float RiderScale = 1.0f;
    }

    /// <summary>
    /// alpha and beta are the numerators and cx and cy the denominators of the projection's x and y
    /// scales; an alpha of 0 makes SetCameraProjection skip the update.
    /// </summary>
    [Serializable]
    public class CameraProjectionParameters
    {
        public float alpha;
        public float beta;
        public float cx;
        public float cy;
    }
}
