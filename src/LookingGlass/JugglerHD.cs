/*
 * Animates a juggling figure and three thrown globes as a set of 82 spheres and feeds them to a
 * full-screen lightfield shader. Each Update rebuilds the clip matrix, pushes material parameters
 * and then calls UpdateJuggler, which recomputes every sphere through the body, arm, leg and globe
 * helpers; all of them end in AddSphere. AddSphere writes into the shared static sphere array and
 * also bins visible spheres into a 5x5 screen grid of nearest distances, from which a focus
 * distance is chosen. The finished array is uploaded to a static ComputeBuffer bound to the
 * material, and OnRenderImage blits the camera image through that material. Focus distance and
 * globe matrices are sent to the material before UpdateJuggler refreshes them, so the shader gets
 * the previous pass's values for these.
 */
using LookingGlass.Extras;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LookingGlass
{
    /// <summary>
    /// Makes Unity run Awake, Update and OnRenderImage in edit mode as well as play mode, so the
    /// buffer and material also exist in the editor.
    /// </summary>
    [ExecuteAlways]
    public class JugglerHD : MonoBehaviour
    {
        /// <summary>
        /// One element of the compute buffer; its stride is taken from Marshal.SizeOf, so the field
        /// order and types here set the layout the shader reads from _SphereArray.
        /// </summary>
        private struct PerfectSphere
        {
            public Vector3 position;
            public float radius;
            public int material;
        }

        /// <summary>
        /// Overwritten every Update while compareFade is true, so the inspector value only holds
        /// when compareFade is off.
        /// </summary>
        [Range(0f, 1f)]
        public float fade;
        public float fadeSplash = 1f;
        public int glassSpheres = 0;
        public int reflectiveFloor;
        /// <summary>
        /// When true, the animation clock advances in steps of 1/24 of a cycle instead of smoothly.
        /// </summary>
        public bool frameMotion = true;
        /// <summary>
        /// Must be assigned: its position is read every Update with no null check.
        /// </summary>
        [SerializeField] private Transform LightSourceTransform;
        [SerializeField] private Transform adjustPosition = null;
        [SerializeField] private Transform adjustPosition2 = null;
        [SerializeField] private float adjust = 1;
        [SerializeField] private float adjust2 = 0;
        [SerializeField] private float adjust3 = 0;
        [SerializeField] private float adjust4 = 0;
        [SerializeField] private Texture2D SplashTexture = null;
        [SerializeField] private Texture2DArray JugglerFrames = null;
        /// <summary>
        /// Shifts the 1/24 stepping of the clock, measured in steps rather than in time.
        /// </summary>
        [SerializeField] private float frameOffset = 0;
        [SerializeField] private Transform cameraPosition = null;

        /// <summary>
        /// Not saved with the scene; it is rebuilt on demand, including after OnDisable destroys
        /// it.
        /// </summary>
        [System.NonSerialized]
        private Material lightfieldMaterial = null;
        /// <summary>
        /// Creates the material when the field is null or refers to a destroyed object, since
        /// Unity's == treats destroyed objects as null.
        /// </summary>
        public Material LightfieldMaterial
        {
            get
            {
                if (lightfieldMaterial == null)
                {
                    CreateLightfieldMaterial();
                }
                return lightfieldMaterial;
            }
        }

        private float cameraDistance = 0.0f;

        /// <summary>
        /// Raw focus distance chosen by UpdateJuggler; Update eases focalPlaneDistance toward it
        /// rather than using it directly.
        /// </summary>
        private float distanceToCamera;
        private float angleToCamera;

        /// <summary>
        /// Scales both the animation clock and the rate at which focus eases toward its target.
        /// </summary>
        public float speed = 1f;

        /// <summary>
        /// Exactly 82 spheres are added each pass: 7 body, head, jaw, 2 eyes, 18 per arm, 16 per
        /// leg and 3 globes. A 83rd AddSphere would index past the end and throw.
        /// </summary>
        private static PerfectSphere[] perfectSphereList = new PerfectSphere[82];
        // PerfectSphere struct is 20 bytes
        private static ComputeBuffer perfectSphereComputeBuffer = null;

        public int ScreenWidth = 1920;
        public int ScreenHeight = 1080;
        public float Aspect = 1.7777778f;
        private const int FocusCellSize = 5;
        /// <summary>
        /// Nearest sphere-surface distance per screen cell, indexed [column, row]; float.MaxValue
        /// marks a cell with no sphere.
        /// </summary>
        float[,] sphereToCamDistances = new float[FocusCellSize, FocusCellSize];

        /// <summary>
        /// Built once in Awake; combined with the transform each frame to map world points to
        /// screen space.
        /// </summary>
        private Matrix4x4 projection;

        private Vector3 prevPosition;

        /// <summary>
        /// Ten times the distance moved since the last Update, so it depends on frame rate.
        /// </summary>
        public float cameraSpeed;

        /// <summary>
        /// Set at the start of UpdateJuggler and read by AddSphere to measure sphere distances.
        /// </summary>
        private Vector3 camPos;

        private void CreateLightfieldMaterial()
        {
            // Resources are bound once here, so the material keeps whichever buffer
            // perfectSphereComputeBuffer held at creation time.
            lightfieldMaterial = new Material(Shader.Find("Holoplay/Lightfield"));

            // core shader reads from _SphereArray for all sphere info
            lightfieldMaterial.SetBuffer("_SphereArray", perfectSphereComputeBuffer);

            // bind main billboard clips
            lightfieldMaterial.SetTexture("_JugglerTex", JugglerFrames);

            // bind main splash screen
            lightfieldMaterial.SetTexture("_SplashTex", SplashTexture);

            // defines layout of pixels in JugglerTexture
            lightfieldMaterial.SetFloat("_AspectRatio", 1.7777778f);

            lightfieldMaterial.SetInt("_2D", 1);
        }

        private void Awake()
        {
            // Seeds prevPosition so the first Update does not measure a jump from the origin.
            prevPosition = transform.position;

            // Runs before OnEnable, so the buffer already exists when the material is created and
            // bound to it.
            InitShaderSphereBuffer();

            // The angle whose tangent is 0.5/0.9, about 29 degrees; doubled below for the vertical
            // field of view.
            float halfFieldOfView = Mathf.Atan2(0.5f, 0.9f) * Mathf.Rad2Deg;

            // Aspect 0.75 narrows the horizontal extent; near 0 and far 10 only matter for depth,
            // which AddSphere does not read.
            projection = Matrix4x4.Perspective(halfFieldOfView * 2.0f, 0.75f, 0.0f, 10.0f);

            // Matrix4x4.Perspective expects the view to look down -z; negating the z column makes
            // the transform's +z (its forward) count as in front.
            Vector4 col = projection.GetColumn(2);
            col = -col;
            projection.SetColumn(2, col);

            // Initial focus target is the distance from the world origin, replaced on the first
            // UpdateJuggler.
            distanceToCamera = transform.position.magnitude;
        }

        private void OnEnable()
        {
            if (lightfieldMaterial == null)
            {
                CreateLightfieldMaterial();
            }
        }

        private void OnDisable()
        {
            if (lightfieldMaterial != null)
            {
                // Destroys the material but leaves the reference; OnEnable and LightfieldMaterial
                // then see it as null and rebuild it.
                DestroyImmediate(lightfieldMaterial);
            }
        }

        private void InitShaderSphereBuffer()
        {
            // The buffer is static, so each instance's Awake releases and replaces the one all
            // instances share.
            perfectSphereComputeBuffer?.Release();
            perfectSphereComputeBuffer = new ComputeBuffer(82, Marshal.SizeOf(typeof(PerfectSphere)));
        }

        private void ResetSphere2CamDistances()
        {
            for (int i = 0; i < FocusCellSize; i++)
            {
                for (int j = 0; j < FocusCellSize; j++)
                {
                    // Resets every cell to the empty marker before spheres are binned again.
                    sphereToCamDistances[j, i] = float.MaxValue;
                }
            }
        }

        private void UpdateDistanceToCamera()
        {
            // Compute the distance as the average of the valid focus targets
            int count = 0;
            float sum = 0f;
            float closest = float.MaxValue;
            for (int i = 0; i < FocusCellSize; i++)
            {
                for (int j = 0; j < FocusCellSize; j++)
                {
                    float v = sphereToCamDistances[j, i];
                    if (v < float.MaxValue)
                    {
                        if (v < closest) closest = v;
                        sum += v;
                        count++;
                    }
                }
            }
            // Only called when focusTargetFound is true, so at least one cell is filled and count
            // is never zero.
            distanceToCamera = sum / count;

            // Limit how much away we will focus, closest target should be
            // visible at the bottom of our focus distance
            float fromClosest = distanceToCamera - closest;
            // Example: cells 0.5, 0.7 and 1.2 average 0.8; closest is 0.5, minSCFDist is
            // 0.1*0.8/0.9 ≈ 0.089, so the result drops to about 0.589, i.e. closest plus
            // minSCFDist.
            float totalDist = distanceToCamera / 0.9f;
            float minSCFDist = 0.1f * totalDist;
            if (fromClosest > minSCFDist)
            {
                distanceToCamera -= fromClosest - minSCFDist;
            }
        }

        private void AddSphere(Vector3 pos, float radius, int material)
        {
            PerfectSphere sphere = new PerfectSphere();

            sphere.position = pos;
            sphere.radius = radius;
            sphere.material = material;

            // The sphere is stored before any visibility test, so every sphere reaches the shader
            // whether or not it counts for focus.
            perfectSphereList[sphereIndex] = sphere;
            sphereIndex++;

            // Distance to the sphere's surface, not its centre.
            float dist = (camPos - pos).magnitude - radius;

            // Distance to sphere ignoring spheres behind the camera
            if (transform.InverseTransformPoint(pos).z - radius < 0) {
                return;
            }

            // MultiplyPoint applies the perspective divide, so x and y come out in -1..1 for
            // points inside the view.
            Vector3 inSS = clip.MultiplyPoint(pos);
            float absInSSx = Mathf.Abs(inSS.x);
            float absInSSy = Mathf.Abs(inSS.y);
            if (absInSSx > 1f || absInSSy > 1f) {
                return;
            }
            // Maps -1..1 onto cells 0..4; e.g. x = -0.3 gives (0.35)*5 = 1.75, column 1, and y =
            // 0.9 gives 4.75, row 4.
            int col = (int)Mathf.Floor(((inSS.x * 0.5f) + 0.5f) * FocusCellSize);
            int row = (int)Mathf.Floor(((inSS.y * 0.5f) + 0.5f) * FocusCellSize);

            // Keeps only the nearest sphere per cell and records that at least one focus target
            // was found this pass.
            if (dist < sphereToCamDistances[col, row])
            {
                sphereToCamDistances[col, row] = dist;
                focusTargetFound = true;
            }
        }

        int sphereIndex = 0;
        private bool focusTargetFound = false;
        private Matrix4x4 clip;

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Runs the camera image through the lightfield shader, which draws the spheres from
            // the bound buffer.
            Graphics.Blit(source, destination, lightfieldMaterial);
        }

        private float fadeTime = 0;
        /// <summary>
        /// Smoothed focus distance actually sent to the shader.
        /// </summary>
        private float focalPlaneDistance = 0.9f;
        public bool compareFade;

        private float smoothTime;

        float time = 0;

        private void Update()
        {            
            // Must be set before UpdateJuggler, because AddSphere projects with it.
            clip = projection * transform.worldToLocalMatrix;
            // E.g. moving 0.05 units in one frame gives 0.5.
            cameraSpeed = ((transform.position - prevPosition) * 10).magnitude;
            prevPosition = transform.position;

            if (compareFade)
            {
                // Advances 0.1 per second and wraps to 0..1, so fade follows a sine from 0 to 1
                // with a ten-second period.
                fadeTime += Time.deltaTime * 0.1f;
                if (fadeTime > 1f)
                {
                    fadeTime -= Mathf.Floor(fadeTime);
                }
                fade = (Mathf.Sin(fadeTime * Mathf.PI * 2f) * 0.5f) + 0.5f;
            }
            // Still camera, dt 0.016, speed 1 gives 0.08 per frame; cameraSpeed 0.5 gives 0.54;
            // cameraSpeed 1 or more gives 1, snapping focus at once.
            float focusSpeed = Mathf.Lerp(5 * Time.deltaTime * speed, 1f, Mathf.Min(cameraSpeed, 1));
            focalPlaneDistance = Mathf.Lerp(focalPlaneDistance, distanceToCamera, focusSpeed);

            // This property access ensures the material exists, which is why the lines below can
            // use the field directly.
            LightfieldMaterial.SetFloat("_Fade", fade);
            LightfieldMaterial.SetFloat("_FadeSplash", fadeSplash);
            LightfieldMaterial.SetInt("_GlassSpheres", glassSpheres);
            LightfieldMaterial.SetInt("_ReflectiveFloor", reflectiveFloor);
            LightfieldMaterial.SetVector("_LightPosition", LightSourceTransform.position);
            LightfieldMaterial.SetFloat("_Adjust", adjust);
            LightfieldMaterial.SetFloat("_Adjust2", adjust2);
            LightfieldMaterial.SetFloat("_Adjust3", adjust3);
            LightfieldMaterial.SetFloat("_Adjust4", adjust4);

            // Uses the target from the previous UpdateJuggler, since that call comes last.
            LightfieldMaterial.SetFloat("_FocusDistance", focalPlaneDistance);

            lightfieldMaterial.SetMatrix("_CameraTransform", transform.localToWorldMatrix);

            // Rotation-only matrices, one per globe, as updated by the previous UpdateGlobes.
            lightfieldMaterial.SetMatrixArray("_GlobeRotations", globeMatrices);

            UpdateJuggler();
        }

        private void UpdateJuggler()
        {
            // Both must be reset each pass: sphereIndex refills the array from slot 0, and the
            // flag tracks targets found in this pass only.
            sphereIndex = 0;
            focusTargetFound = false;

            Transform tf = transform;
            Vector3 pos = tf.position;
            camPos = pos;

            ResetSphere2CamDistances();

            const float floorY = -0.4755597f;
            // Distance along the forward ray to the plane y = floorY; a level forward gives
            // infinity or NaN, which fails the 0..3 test below.
            float floorDist = (floorY - pos.y) / tf.forward.y;
            float lastDist = distanceToCamera;
            // Marker value; if nothing sets a target, the final check restores lastDist.
            distanceToCamera = float.MaxValue;
            angleToCamera = float.MaxValue;

            // At speed 1, one animation cycle (time 1) takes 0.8 seconds.
            smoothTime += Time.deltaTime * 1.25f * speed;
            // E.g. smoothTime 0.1 and frameOffset 0 gives floor(2.4)/24 = 2/24 ≈ 0.083.
            if (frameMotion)
                time = (Mathf.Floor(smoothTime * 24 + frameOffset) / 24);
            else
                time = smoothTime;

            LightfieldMaterial.SetFloat("_ExternalTime", time);

            // Bob of ±0.0112 around 0.0028, one cycle per unit of time.
            float jumpHeight = Mathf.Cos(time * Mathf.PI * 2f) * 0.0112f + 0.0028f;
            Vector3 bodyPos = new Vector3(Mathf.Lerp(-0.0113f, 0f, Mathf.Sin(time * Mathf.PI * 2f) * 0.5f + 0.5f), jumpHeight - 0.0888f, 0.0038f);
            float bodyRotationAngle = Mathf.Sin(time * Mathf.PI * 2) * 0.0333f + 0.0379f;
            Vector3 bodyDir = new Vector3(Mathf.Sin(bodyRotationAngle), Mathf.Cos(bodyRotationAngle), -0.0435f).normalized;
            // Perpendicular to bodyDir in the xy plane; used to place left and right parts.
            Vector3 bodyTangent = new Vector3(bodyDir.y, -bodyDir.x);
            Vector3 bodyVector = bodyDir * 0.155f;

            // Body goes first and fills slots 0-6; the call order below fixes each part's buffer
            // index.
            UpdateBody(bodyPos, bodyVector);

            // head
            Vector3 headPos = bodyPos + bodyDir * 0.265f;
            // Material ids used here: 0 body, 1 head and limbs, 2 jaw, 3 eyes, 4 globes.
            AddSphere(headPos, 0.0225f, 1);

            Vector3 jawPos = headPos + bodyDir * 0.073f;
            AddSphere(jawPos, 0.06f, 2);

            // eyes
            Vector3 eyePos = jawPos + bodyDir * -0.001f + new Vector3(0f, 0f, 0.048f);
            AddSphere(eyePos + bodyTangent * -0.023f, 0.018f, 3);
            AddSphere(eyePos + bodyTangent * 0.023f, 0.018f, 3);

            // Both branches add the same number of spheres per limb, so the total stays 82 either
            // way.
            if (enhance)
            {
                UpdateArm(bodyPos, bodyDir, bodyTangent, -1f, time, 0.2f, 27.5764f, 0.1f, 0.348f, 0.15f);
            }
            else
            {
                // Two fixed poses; UpdateArmNew blends between them over the cycle.
                Vector3 elbowPos1 = new Vector3(-0.1330711f, -0.06090057f, -0.03502348f);
                Vector3 elbowPos2 = new Vector3(-0.1638542f, -0.06170889f, -0.04937344f);
                Vector3 handPos1 = new Vector3(-0.205701f, -0.1631963f, 0.1747626f);
                Vector3 handPos2 = new Vector3(-0.1723142f, -0.1046455f, 0.162622f);

                UpdateArmNew(bodyPos, bodyDir, bodyTangent, -1f, time, handPos1, handPos2, elbowPos1, elbowPos2);
            }

            if (enhance)
            {
                UpdateArm(bodyPos, bodyDir, bodyTangent, 1f, time, -0.01f, 17.5764f, 0.12f, 0.1f, 0.149f);
            }
            else
            {
                Vector3 elbowPos1 = new Vector3(0.2059535f, -0.06695729f, -0.06494752f);
                Vector3 elbowPos2 = new Vector3(0.2139776f, -0.06065086f, -0.04810308f);
                Vector3 handPos1 = new Vector3(0.267135f, -0.1515718f, 0.1650455f);
                Vector3 handPos2 = new Vector3(0.1993796f, -0.09376357f, 0.1693054f);

                UpdateArmNew(bodyPos, bodyDir, bodyTangent, 1f, time, handPos1, handPos2, elbowPos1, elbowPos2);
            }

            if (enhance)
            {
                // Foot positions are fixed; only hip and knee move.
                UpdateLeg(bodyPos, bodyDir, bodyTangent, -1f, new Vector3(-0.085f, -0.4639091f, -0.035f), -30f * Mathf.Deg2Rad);
            }
            else
            {
                Vector3 kneePos1 = new Vector3(-0.0718934f, -0.2919172f, -4.939138E-07f);
                Vector3 kneePos2 = new Vector3(-0.06947324f, -0.2921065f, -0.02101809f);

                UpdateLegNew(bodyPos, bodyDir, bodyTangent, -1f, time, new Vector3(-0.085f, -0.4639091f, -0.035f), kneePos1, kneePos2);
            }

            if (enhance)
            {
                UpdateLeg(bodyPos, bodyDir, bodyTangent, 1f, new Vector3(0.06f, -0.463551f, 0.056f), -10f * Mathf.Deg2Rad);
            }
            else
            {
                Vector3 kneePos1 = new Vector3(0.06099774f, -0.2860187f, 0.09104142f);
                Vector3 kneePos2 = new Vector3(0.07063742f, -0.2921929f, 0.05820643f);

                UpdateLegNew(bodyPos, bodyDir, bodyTangent, 1f, time, new Vector3(0.06f, -0.463551f, 0.056f), kneePos1, kneePos2);
            }

            // Globes come last and fill slots 79-81.
            UpdateGlobes(time);

            // Prefers sphere targets; the floor is used only when no sphere was visible and the
            // floor lies 0 to 3 units ahead.
            if (focusTargetFound)
            {
                UpdateDistanceToCamera();
            }
            else if (!focusTargetFound && floorDist > 0.0f && floorDist < 3.0f)
            {
                distanceToCamera = floorDist;
                focusTargetFound = true;
            }

            // Caps the change at 1 per pass: lastDist 0.8 and a new 2.5 differ by 1.7, so the
            // result becomes 1.8.
            float speedOfCameraChange = Mathf.Abs(distanceToCamera - lastDist);
            if (speedOfCameraChange > 1f)
            {
                distanceToCamera -= Mathf.Sign(distanceToCamera - lastDist) * (speedOfCameraChange - 1f);
            }

            // Keeps focus from reaching zero or going negative.
            if (distanceToCamera < 0.01f)
            {
                distanceToCamera = 0.01f;
            }

            // With no target at all, the capped value is discarded and the previous distance kept.
            if (!focusTargetFound)
            {
                distanceToCamera = lastDist;
            }

            // Uploads the whole array every pass, including spheres that fail the focus tests.
            if (perfectSphereComputeBuffer != null)
            {
                perfectSphereComputeBuffer.SetData(perfectSphereList);
            }
        }

        private void UpdateBody(Vector3 bodyPos, Vector3 bodyVector)
        {
            // Seven spheres along bodyVector, widening from 0.07 to 0.097.
            int sphereCount = 7;
            float startRadius = 70f / 1000f;
            float endRadius = 97f / 1000f;
            int material = 0;

            AddSphereArray(bodyPos, bodyVector, sphereCount, startRadius, endRadius, material, 0);
        }

        private void AddSphereArray(Vector3 pos, Vector3 posDelta, int sphereCount, float startRadius, float endRadius, int material, int truncate = 0)
        {
            // truncate drops the last spheres; limbs pass 1 so the joint sphere is added once, by
            // the next segment, which starts there.
            for (int i = 0; i < sphereCount-truncate; i++)
            {
                // sphereCount must be at least 2; e.g. 8 gives steps of 1/7, so the untruncated
                // last sphere lands exactly at pos + posDelta.
                float normalizedIndex = (float)i / (sphereCount - 1);
                Vector3 addPos = pos + posDelta * normalizedIndex;
                AddSphere(addPos, Mathf.Lerp(startRadius, endRadius, normalizedIndex), material);
            }
        }

        /// <summary>
        /// Unit vector from a yaw around z and a pitch out of the xy plane.
        /// </summary>
        private Vector3 AngleVector(float yaw, float pitch)
        {
            float cosp = Mathf.Cos(pitch);
            return new Vector3(Mathf.Cos(yaw) * cosp, Mathf.Sin(yaw) * cosp, Mathf.Sin(pitch));
        }

        private void UpdateArm(Vector3 bodyPos, Vector3 bodyDir, Vector3 bodyTangent, float leftRight, float time, float upperSwing, float upperAngle, float lowerSwing, float lowerAngle, float upperTwist)
        {
            float ftime = time * Mathf.PI * 2;
            // leftRight is -1 or 1 and mirrors the shoulder across the body.
            Vector3 shoulderPos = bodyPos + (0.22f) * bodyDir + (0.085f * leftRight) * bodyTangent;
            float upperAngleRad = upperAngle * Mathf.Deg2Rad;
            // upperAngle arrives in degrees and is converted here.
            Vector3 upperArmPom = new Vector3(leftRight * Mathf.Cos(upperAngleRad), Mathf.Sin(upperAngleRad), 0f);
            // Debug lines show only in the Scene view and do not affect the spheres.
            Debug.DrawLine(shoulderPos, shoulderPos + upperArmPom, Color.red);
            float newAngle = (-Mathf.Sin(ftime) * upperSwing);
            Vector3 upperArmPom3 = new Vector3(0, Mathf.Sin(newAngle), Mathf.Cos(newAngle));
            Debug.DrawLine(shoulderPos, shoulderPos + upperArmPom3, Color.green);
            // Upper-arm direction is the cross of the fixed and swinging vectors, mirrored by
            // leftRight; its length is not normalised.
            Vector3 upperArmVector = Vector3.Cross(upperArmPom, upperArmPom3) * leftRight;
            Debug.DrawLine(shoulderPos, shoulderPos + upperArmVector, Color.blue);
            Vector3 posDelta = upperArmVector* 0.223f;
            // Seven spheres of radius 0.022; the elbow itself is added by the forearm array.
            AddSphereArray(shoulderPos, posDelta, 8, 22f / 1000f, 22f / 1000f, 1, 1);
            Vector3 elbowPos = shoulderPos + posDelta;

            // Unlike upperAngle, lowerAngle is used directly as radians.
            float lowerArmAngle = (-Mathf.Sin(ftime) * lowerSwing + lowerAngle);
            Vector3 lowerArmPom3 = new Vector3(0, Mathf.Cos(lowerArmAngle), Mathf.Sin(lowerArmAngle));
            Debug.DrawLine(elbowPos, elbowPos + lowerArmPom3, Color.yellow);   

            float twist = Mathf.Sin(ftime) * upperTwist;
            // Twists the forearm's rotation axis in the xz plane as the cycle runs.
            Vector3 armAxis = new Vector3(Mathf.Cos(twist) * leftRight, 0f, Mathf.Sin(twist));
            upperArmPom3 = Vector3.Cross(armAxis, lowerArmPom3) * leftRight;
            Debug.DrawLine(elbowPos, elbowPos + upperArmPom3, Color.magenta);
            posDelta = upperArmPom3 * 0.1896668f;
            // Eleven spheres tapering from 0.022 to 0.011, the last one at the hand.
            AddSphereArray(elbowPos, posDelta, 11, 22f / 1000f, 11f / 1000f, 1, 0);
        }

        private void UpdateArmNew(Vector3 bodyPos, Vector3 bodyDir, Vector3 bodyTangent, float leftRight, float time, Vector3 handPos1, Vector3 handPos2, Vector3 elbowPos1, Vector3 elbowPos2)
        {
            float ftime = time * Mathf.PI * 2;
            Vector3 shoulderPos = bodyPos + (0.216f) * bodyDir + (0.084f * leftRight) * bodyTangent;
            // Elbow and hand are used as given, not offset by bodyPos, so only the shoulder
            // follows the body's bob.
            Vector3 elbowPos = Vector3.Lerp(elbowPos1, elbowPos2, Mathf.Sin(ftime) * 0.5f + 0.5f);
            AddSphereArray(shoulderPos, elbowPos-shoulderPos, 8, 23f / 1000f, 23f / 1000f, 1, 1);
            Vector3 handPos = Vector3.Lerp(handPos1, handPos2, Mathf.Sin(ftime) * 0.5f + 0.5f);
            AddSphereArray(elbowPos, handPos-elbowPos, 11, 22f / 1000f, 12f / 1000f, 1, 0);
        }

        private void UpdateLeg(Vector3 bodyPos, Vector3 bodyDir, Vector3 tangentDir, float leftRight, Vector3 footPos, float legAimAngle)
        {
            // Hip point, mirrored left or right by leftRight.
            Vector3 legStart = bodyPos + (-0.04284833f) * bodyDir + (0.072f * leftRight) * tangentDir;
            Vector3 targetVector = footPos - legStart;
            Vector3 offsetVector = new Vector3(Mathf.Sin(legAimAngle), 0, Mathf.Cos(legAimAngle));

            // The part of offsetVector perpendicular to the hip-to-foot line; it sets the side the
            // knee bends toward.
            Vector3 offsetDirection = Vector3.Cross(Vector3.Cross(targetVector, offsetVector), targetVector).normalized;

            float femur = 0.173f;
            float tibia = 0.183f;
            float dist = targetVector.magnitude;

            // Caps reach at femur plus tibia (0.356) so the acos argument does not exceed 1; at
            // full reach b2 is 0 and the leg is straight.
            if (dist > femur + tibia) dist = femur + tibia;

            // Law of cosines for the hip angle; e.g. dist 0.3 gives about 0.833, b2 ≈ 33.7°,
            // offset ≈ 0.096 and femur4Z ≈ 0.144.
            float b2 = Mathf.Acos((femur * femur + dist * dist - tibia * tibia) / (2 * femur * dist));
            float offset = Mathf.Sin(b2) * femur;
            float femur4Z = Mathf.Sqrt(femur * femur - offset * offset);
            Vector3 targetDir = targetVector / dist;

            // Knee lies femur4Z along the hip-to-foot line and offset out to the side.
            Vector3 kneePos = legStart + (targetDir * femur4Z) + offset * offsetDirection;

            AddSphereArray(legStart, kneePos - legStart, 8, 22f / 1000f, 22f / 1000f, 1, 1);

            AddSphereArray(kneePos, footPos - kneePos, 9, 22f / 1000f, 11f / 1000f, 1, 0);
        }

        private void UpdateLegNew(Vector3 bodyPos, Vector3 bodyDir, Vector3 tangentDir, float leftRight, float time, Vector3 footPos, Vector3 kneePos1, Vector3 kneePos2)
        {
            // Uses world up and right instead of the body axes, so the hip does not tilt with the
            // body.
            Vector3 thighPos = bodyPos + (-0.04284833f) * Vector3.up + (0.072f * leftRight) * Vector3.right;
            float ftime = time * Mathf.PI * 2;
            // Uses cos while the arms use sin, so knees move a quarter cycle apart from the arms.
            Vector3 kneePos = Vector3.Lerp(kneePos1, kneePos2, Mathf.Cos(ftime) * 0.5f + 0.5f);
            AddSphereArray(thighPos, kneePos-thighPos, 8, 24f / 1000f, 24f/ 1000f, 1, 1);
            AddSphereArray(kneePos, footPos - kneePos, 9, 24f / 1000f, 11f / 1000f, 1, 0);
        }
        

        private Vector3 GlobePos(float time, float height)
        {
            float radius = 0.18f;
            float g = -7.85f;
            // v_0 = -g/2 makes y zero at t = 0 and t = 1 with a peak of about 0.981 at t = 0.5,
            // before scaling by height.
            float v_0 = (-g * 0.5f);
            float y = v_0 * time + 0.5f * g * (time * time);
            // x runs linearly from about -0.169 at t = 0 to about 0.191 at t = 1.
            return new Vector3(0.01144838f - radius + time * radius * 2, -0.061f + y * height, 0.1596958f);
        }

        /// <summary>
        /// Accumulated Euler angles per globe, turned into the matrices sent to the shader.
        /// </summary>
        private Vector3[] globeRotations = new Vector3[3];
        private Matrix4x4[] globeMatrices = new Matrix4x4[3];

        private float prevTime = 0;

        private void UpdateGlobes(float time)
        {
            float h = 0.49f;
            int i;
            for (i = 0; i < 3; ++i)
            {
                // Each globe is one time unit behind the next in a three-unit cycle; e.g. time 2.5
                // gives tt 2.5, 0.5 and 1.5.
                float tt = Mathf.Repeat(time + i * 1f, 3f);
                float th = h;
                float sign = 1f;
                // The last third of the cycle is the return: direction reversed, arc a quarter as
                // high, spin reversed.
                if (tt >= 2)
                {
                    th = th * 0.25f;
                    tt = 3 - tt;
                    sign = -1;
                }
                else
                {
                    tt = tt * 0.5f;
                }

                // Spin grows with elapsed animation time, so with frameMotion it advances in 1/24
                // steps.
                globeRotations[i] += sign * (time - prevTime) * new Vector3(97f, 61f, 0);
                globeMatrices[i] = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(globeRotations[i]), Vector3.one);
                Vector3 tp = GlobePos(tt, th);

                AddSphere(tp, 0.072f, 4);
            }

            // Stored so the next call spins by only the time that has passed.
            prevTime = time;
        }

        /// <summary>
        /// Picks the procedural arm and leg solvers over blending between fixed poses.
        /// </summary>
        public bool enhance;
    }
}
