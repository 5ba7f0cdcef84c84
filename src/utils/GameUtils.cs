/*
 * Static helpers for gameplay scenes: focusing or building an object's upgrade root, spawning
 * trajectory objects, sampling Catmull-Rom splines and querying sampled paths by normalized time,
 * building hint circles, and filling a UI table with mech portraits. CalculateCatmullRom produces
 * the position and rotation arrays that the CalculateSpline samplers then read. Those samplers
 * treat an array of length L as L equal slices of the 0..1 range. The trajectory and circle
 * helpers load prefabs and materials by path through TemplateCache and MaterialCache. The second
 * addTrajectory overload reseeds Unity's global random generator.
 */
using System;
using System.Security.Cryptography;
using settings;
using UI;
using UnityEngine;
using world;
using Engine;


namespace utils
{
    public class GameUtils
    {
		/// <summary>
		/// Focuses the root of the template's upgrade chain. If that root already exists as a world
		/// object, every layer is cleared and a ShowMe layer on it, with an Idle state and tagged
		/// with menuItem, becomes the only layer. Otherwise the build menu opens for the root
		/// template. Both paths return true.
		/// </summary>
		public static bool showObject(ObjectTemplate template, String menuItem)
		{
            String rootId = UpgradeMatrix.getRoot(template.Id);
            GameObject root = ObjectManager.instance.getObject(rootId, true);
            if (root != null)
			{
				LayerManager.Current.removeAll();
				LayerManager.Current.addLayer(new ShowMe(root, new Idle(), menuItem));
			}
			else
			{
                WorldInstance.openBuildMenu(ObjectTemplate.Templates[ rootId ]);
            }
            return true;
		}

        /// <summary>
        /// Both times are scaled by 1000 before Init, so a startTime of 5 becomes 5000. The model
        /// and indicator come from the caller's template paths, while the material and trajectory
        /// window paths are fixed.
        /// </summary>
        public static GameObject addTrajectory(int sourceSector, int destinationSector, long startTime, long endTime, String modelName, String indicatorName)
        {
            GameObject spline = new GameObject("Spline");
            MetaMapTrajectoryBehaviour spline_behaviour = spline.AddComponent<MetaMapTrajectoryBehaviour>();

            spline_behaviour.IndicatorTemplate = TemplateCache.getTemplate(indicatorName);
            spline_behaviour.ModelTemplate     = TemplateCache.getTemplate(modelName);
            spline_behaviour.MaterialTemplate  = MaterialCache.getMaterial("Meta2/Materials/TrajectoryEnemy");
            spline_behaviour.TrajectoryWindowTemplate = TemplateCache.getTemplate("Meta2/Prefabs/TrajectoryWindow");

            spline_behaviour.Init(sourceSector, destinationSector, startTime*1000, endTime*1000);

            return spline;
        }

        /// <summary>
        /// Places the trajectory at the owner's current position. Seeding with sourceSector gives
        /// the same direction for every call with that sector: a mostly +z vector jittered by up to
        /// 0.1 on x and y, then normalized. The seed is Unity's global one, so later Random calls
        /// elsewhere continue from this sequence. Float times are scaled by 1000 and truncated to
        /// long, so 1.2345 becomes 1234.
        /// </summary>
        public static GameObject addTrajectory(GameObject owner, int sourceSector, float startTime, float endTime)
        {
            Vector3 sourcePos = owner.transform.position;

            UnityEngine.Random.seed = sourceSector;
            Vector3 dir = Vector3.Normalize(new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), 1.0f));

            GameObject spline = new GameObject("Spline");
            MetaMapTrajectoryBehaviour spline_behaviour = spline.AddComponent<MetaMapTrajectoryBehaviour>();

            spline_behaviour.IndicatorTemplate = TemplateCache.getTemplate("Meta2/Prefabs/IndictatorTriangle");
            spline_behaviour.ModelTemplate     = TemplateCache.getTemplate("Meta2/Prefabs/TrajectoryEnemy3D");
            spline_behaviour.MaterialTemplate  = MaterialCache.getMaterial("Meta2/Materials/TrajectoryEnemy");
            spline_behaviour.TrajectoryWindowTemplate = TemplateCache.getTemplate("Meta2/Prefabs/TrajectoryWindow");

            spline_behaviour.Init(dir, sourcePos, (long)(startTime*1000), (long)(endTime*1000), false);

            return spline;
        }
        /// <summary>
        /// Samples a Catmull-Rom curve through splinePositions at numSegments+1 evenly spaced
        /// parameter steps, which is at least 31 samples because numSegments is raised to 30. It
        /// also computes one orientation per sample. The curve runs from splinePositions[1] to
        /// splinePositions[Length-2], and the first and last points only shape the ends, so at
        /// least four points are needed.
        /// </summary>
        public static void CalculateCatmullRom(Vector3[] splinePositions, int numSegments, out Vector3[] outPositions, out Quaternion[] outRotations)
        {
            numSegments = Mathf.Max(numSegments, 30);

            outPositions = new Vector3[numSegments + 1];
            outRotations = new Quaternion[numSegments + 1];

            // This is the count of curve spans, each built from four consecutive control points;
            // with 5 points there are 2 spans and inc is 0.5.
            int numSplinePositions = splinePositions.Length - 3;

            //length of a single segment
            float inc = 1.0f / numSplinePositions;

            //determine points along spline
            for (int i = 0; i <= numSegments; i++)
            {
                //what point are we at along entire spline?
                //(ie, what is our 't'?)
                float currPoint = (float)i / numSegments;

                //calculate which segment we are on
                //and where on that segment we are
                int currSegment = 1;
                while (currPoint >= currSegment * inc) currSegment++;
                // The clamp keeps the last sample, at currPoint 1.0, on the final span. With 5
                // points the loop reaches 3, and without the clamp currSegment+2 would index past
                // the array.
                currSegment = Mathf.Min(currSegment, numSplinePositions);

                float t = currPoint - (currSegment * inc);

                //transform t to be between 0 and 1 in this segment
                //instead of 0 and numSegments
                t /= inc;
                // Worked example with 5 points: currPoint 0.25 gives currSegment 1 and t =
                // (0.25-0.5)/0.5+1 = 0.5, halfway between points 1 and 2. currPoint 1.0 clamps to
                // span 2 with t = 1, which lands exactly on point 3.
                t++;

                //get the 4 points
                outPositions[i] = GetCatmullRomPoint(splinePositions[currSegment - 1],
                                                     splinePositions[currSegment],
                                                     splinePositions[currSegment + 1],
                                                     splinePositions[currSegment + 2],
                                                     t);
            }

            // Each rotation's forward points from the later sample back to the earlier one,
            // against the direction of travel. The sample's own position vector is the up hint,
            // and the factor 2 does not change that direction.
            int LastIndex = outPositions.Length - 1;
            //start and end, based on point before/after optimal
            outRotations[0] = Quaternion.LookRotation(outPositions[0] - outPositions[1], outPositions[1] * 2);
            outRotations[LastIndex] = Quaternion.LookRotation(outPositions[LastIndex - 1] - outPositions[LastIndex], outPositions[LastIndex] * 2);

            //do the rest, based on incoming and outgoing vector
            for (int i = 1; i < numSegments; i++)
            {
                Quaternion rot1 = Quaternion.LookRotation(outPositions[i - 1] - outPositions[i], outPositions[i] * 2);
                Quaternion rot2 = Quaternion.LookRotation(outPositions[i] - outPositions[i + 1], outPositions[i + 1] * 2);

                // Interior samples take the halfway slerp between the incoming and outgoing
                // backward directions, which smooths the turn at each sample.
                outRotations[i] = Quaternion.Slerp(rot1, rot2, 0.5f);
            }
        }
        /// <summary>
        /// Evaluates the uniform Catmull-Rom polynomial per axis. A t of 0 returns p1 and a t of 1
        /// returns p2, while p0 and p3 set the tangents. Values of t outside 0..1 extrapolate along
        /// the same cubic.
        /// </summary>
        public static Vector3 GetCatmullRomPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            Vector3 a = new Vector3();

            //return result of formula
            float t2 = t * t;
            float t3 = t2 * t;
            a.x = 0.5f * ((2f * p1.x) + (-p0.x + p2.x) * t + (2f * p0.x - 5f * p1.x + 4f * p2.x - p3.x) * t2 + (-p0.x + 3f * p1.x - 3f * p2.x + p3.x) * t3);
            a.y = 0.5f * ((2f * p1.y) + (-p0.y + p2.y) * t + (2f * p0.y - 5f * p1.y + 4f * p2.y - p3.y) * t2 + (-p0.y + 3f * p1.y - 3f * p2.y + p3.y) * t3);
            a.z = 0.5f * ((2f * p1.z) + (-p0.z + p2.z) * t + (2f * p0.z - 5f * p1.z + 4f * p2.z - p3.z) * t2 + (-p0.z + 3f * p1.z - 3f * p2.z + p3.z) * t3);

            return a;
        }

        /// <summary>
        /// Linear interpolation over a sampled path that treats an array of length L as L equal
        /// slices of width 1/L. Example with L = 4: time 0.3 stops the loop at index 2, so the
        /// result lerps from spline[1] to spline[2] by (0.3-0.25)/0.25 = 0.2. Times above (L-1)/L,
        /// such as 0.8 here, return the last point unchanged.
        /// </summary>
        public static Vector3 CalculateSplinePosition(Vector3[] spline, float normalizedTime)
        {
            normalizedTime = Mathf.Clamp01(normalizedTime);
            // Exact 0 and 1 return the endpoints directly. A time of 0 would otherwise leave
            // currSegment at 0 and read spline[-1].
            if (normalizedTime == 0)
                return spline[0];
            if (normalizedTime == 1)
                return spline[spline.Length - 1];

            
            int currSegment = 0;
            //length of a single segment
            float inc = 1.0f / spline.Length;

            while (currSegment * inc < normalizedTime)
                currSegment++;

            if (currSegment >= spline.Length)
                return spline[currSegment - 1];


            Vector3 currentSplinePoint = spline[currSegment - 1];
            Vector3 nextSplinePoint = spline[currSegment];
            float prevInc = (currSegment - 1) * inc;

            float dist = normalizedTime - prevInc;

            return Vector3.Lerp(currentSplinePoint, nextSplinePoint, dist / inc);
        }
        /// <summary>
        /// Uses the same slicing as CalculateSplinePosition, applied to a rotation array such as
        /// the one from CalculateCatmullRom. Quaternion.Lerp blends and normalizes rather than
        /// slerping.
        /// </summary>
        public static Quaternion CalculateSplineRotation(Quaternion[] spline, float normalizedTime)
        {
            normalizedTime = Mathf.Clamp01(normalizedTime);
            if (normalizedTime == 0)
                return spline[0];
            if (normalizedTime == 1)
                return spline[spline.Length - 1];


            int currSegment = 0;
            //length of a single segment
            float inc = 1.0f / spline.Length;

            while (currSegment * inc < normalizedTime)
                currSegment++;

            if (currSegment >= spline.Length)
                return spline[currSegment - 1];

            float prevInc = (currSegment - 1) * inc;

            float dist = normalizedTime - prevInc;

            return Quaternion.Lerp(spline[currSegment - 1], spline[currSegment], dist / inc);
        }

        /// <summary>
        /// Returns the path length travelled up to normalizedTime. The loop adds each full span it
        /// crosses, then subtracts the part of the last span that lies beyond the interpolated
        /// point. Example with L = 4 and time 0.3: the loop adds d(0,1) and d(1,2), the point sits
        /// 0.2 of the way along span 1 to 2, and 0.8·d(1,2) is removed, leaving d(0,1) +
        /// 0.2·d(1,2).
        /// </summary>
        public static float CalculateSplineDist(Vector3[] spline, float normalizedTime)
        {
            normalizedTime = Mathf.Clamp01(normalizedTime);
            if (normalizedTime == 0)
                return 0;

            float dist = 0;

            int currSegment = 0;
            //length of a single segment
            float inc = 1.0f / spline.Length;

            while (currSegment * inc < normalizedTime)
            {
                // This guard matters on the last iteration, where currSegment+1 would be past the
                // end.
                if (currSegment + 1 < spline.Length)
                    dist += Vector3.Distance(spline[currSegment], spline[currSegment + 1]);

                currSegment++;
            }

            // Times past (L-1)/L end here with the full polyline length.
            if (currSegment >= spline.Length)
                return dist;

            Vector3 currentSplinePoint = spline[currSegment - 1];
            Vector3 nextSplinePoint = spline[currSegment];
            float prevInc = (currSegment - 1) * inc;

            float t = normalizedTime - prevInc;

            Vector3 pos = Vector3.Lerp(currentSplinePoint, nextSplinePoint, t / inc);

            dist -= Vector3.Distance(spline[currSegment], pos);

            return dist;
        }

        /// <summary>
        /// Returns the index the other samplers would lerp toward: k for times in ((k-1)/L, k/L],
        /// and 0 for time 0. With L = 4, times of 0.8 or 1 return 4, which is one past the last
        /// valid index.
        /// </summary>
        public static int CalculateSplineIndex(Vector3[] spline, float normalizedTime)
        {
            normalizedTime = Mathf.Clamp01(normalizedTime);
            if (normalizedTime == 0)
                return 0;

            int currSegment = 0;
            //length of a single segment
            float inc = 1.0f / spline.Length;

            while (currSegment * inc < normalizedTime)
                currSegment++;

            return currSegment;
        }

        /// <summary>
        /// Shortcut with a thickness of 0.15 and the defaults of the next overload.
        /// </summary>
        public static GameObject CreateCircle(UnityEngine.Transform parent, float radius)
        {
            return CreateCircle(parent, radius, 0.15f);
        }
        public static GameObject CreateCircle(UnityEngine.Transform parent, float radius, float thickness)
        {
            // Defaults are a second UV range from 0 to 1, 128 segments and the generic hint
            // material.
            return CreateCircle(parent, radius, thickness, 0.0f, 1, 128, "UI/3D/Materials/GenericHint");
        }

        /// <summary>
        /// Creates a ring mesh object tagged fx under parent, lifted 0.05 along the parent's local
        /// y. The UV vectors passed to MeshUtils are fixed except for the second components of the
        /// last two, which come from startUV1 and endUV1.
        /// </summary>
        public static GameObject CreateCircle(UnityEngine.Transform parent, float radius, float thickness, float startUV1, float endUV1, int numSegments, string materialName)
        {
            GameObject hitGameObject = new GameObject();
            hitGameObject.tag = "fx";
            hitGameObject.AddComponent(typeof(MeshFilter));
            hitGameObject.AddComponent(typeof(MeshRenderer));
            Material hintMaterial = MaterialCache.getMaterial(materialName);

            MeshFilter mf = hitGameObject.GetComponent<MeshFilter>();
            mf.mesh = MeshUtils.CreateCircle(radius, thickness, numSegments, new Vector2(0.5234375f, 0.0f), new Vector2(0.7265625f, 1.0f), new Vector2(0.3125f, startUV1), new Vector2(0.46875f, endUV1));
            hitGameObject.transform.parent = parent;
            hitGameObject.transform.localPosition = new Vector3(0, 0.05f, 0);
            hitGameObject.renderer.material = hintMaterial;
            return hitGameObject;
        }

        /// <summary>
        /// Fills a UITable with one portrait per mech the component is limited to, or with a single
        /// all-mechs portrait when there is no limit list. The table's first child serves as the
        /// portrait template. Dev-only mechs are shown only when the environment value is 1.
        /// </summary>
        public static void addLimitPortraits(UnityEngine.Transform table, ComponentTemplate template)
        {
            int i = 0;
            if (  template.LimitUse != null && template.LimitUse.Length > 0 )
            {
                bool isDev = net.CYTATEC.instance.getEnvironment() == 1;
                // count is the number of portraits to show. copies starts at 1 because the
                // existing first child already provides one portrait.
                int count = countLimits(template, isDev);

                int copies = 1;
                // The loop stops once copies reaches count, so 3 visible mechs produce exactly 2
                // copies. The later loop reads child i for each visible mech, so the table must
                // end up with at least that many children.
                for (i = 0; i < template.LimitUse.Length && copies < count; i++)
                {
                    MechTemplate mt = MechTemplate.Templates[template.LimitUse[i]];

                    // Only add dev limits when client is in dev or if its not a dev mech
                    if (isDev || !mt.DevOnly)
                    {
                        UnityUtils.copy(table.GetChild(0).gameObject);
                        copies++;
                    }
                }

                UITable grid = table.GetComponent<UITable>();
                grid.Reposition();

                // i is reused as the child index and advances only for visible mechs, which keeps
                // it aligned with the copies made above. A temporary Mech with "temp" appended to
                // its id is built only to request its portrait.
                i = 0;
                foreach (String id in template.LimitUse)
                {
                    MechTemplate mt = MechTemplate.Templates[id];

                    if (isDev || !mt.DevOnly)
                    {
                        world.Mech m = new world.Mech();
                        m.Template = mt;
                        m.Id = mt.Id + "temp";

                        UITexture portrait = table.GetChild(i).GetComponent<UITexture>();
                        portrait.mainTexture = PortraitCache.GetPortrait(m, false);
                        i++;
                    }
                }
            }
            else
            {
                // With no limit list, only the first child is given a texture.
                UITable grid = table.GetComponent<UITable>();
                grid.Reposition();

                UITexture portrait = table.GetChild(0).GetComponent<UITexture>();
                portrait.mainTexture = TextureCache.getTexture("Mechs/mechAll");
            }
        }

        /// <summary>
        /// Counts the limit entries that pass the same dev filter that addLimitPortraits applies
        /// when assigning portraits.
        /// </summary>
        private static int countLimits(ComponentTemplate template, bool isDev)
        {
            int count = 0;
            for (int i = 0; i < template.LimitUse.Length; i++)
            {
                MechTemplate mt = MechTemplate.Templates[template.LimitUse[i]];
                if (isDev || mt.DevOnly == false)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
