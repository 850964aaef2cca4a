/*
 * Spawns, animates and recycles the moving streaks of meteor showers each frame. Update caches the
 * style colour and the navigator rotation, then UpdateVisibility decides which showers are active
 * for the current Julian day and hands each one to UpdateLights. UpdateLights adds simple meteors
 * up to a strength-based limit and adds one stretched big meteor after a pause once that limit is
 * full; it also moves and fades every light and removes faded ones. Each Light model is paired
 * with one pooled BaseMeteorLightScript through lightToMeteorLight, and GetUnusedMeteorLight and
 * RecycleMeteorLight move these pairs in and out of per-kind queues. The component activates
 * itself according to a store entry's state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;
using Light = Evrerel.Sky.Meteor.Light;

using System;

namespace Evrerel.StarWalk
{
    // Класс, управляющий метеорами
    public class MeteorsScript : MonoBehaviour
    {
        /// <summary>
        /// Also read by BigMeteorLightScript in its line-width formula.
        /// </summary>
        public static readonly float BIG_METEOR_TRAJECTORY_STRETCH = 100;

        /// <summary>
        /// Multiplier applied to RaDecToWorld results to place meteor endpoints; big meteors are
        /// also pushed outward from this radius.
        /// </summary>
        private const float FACTOR = 1024;
            
        /// <summary>
        /// Upper bound on pooled scripts per queue; RecycleMeteorLight destroys any script that
        /// would exceed it.
        /// </summary>
        private const int CACHE_MAX_SIZE = 30;

        public GameObject simpleMeteorLightPrefab;
        public GameObject bigMeteorLightPrefab;

        public int limit; // число активных метеоров одновременно
        public float trajectoryOffsetCoef;
        public float lineWidth;
        public float stretchCoef;

        public float maxAngleSimpleMeteor;
        public float minTimeSimpleMeteor;
        public float maxTimeSimpleMeteor;
        public float fadeTimeSimpleMeteor;

        public float minAngleBigMeteor;
        public float maxAngleBigMeteor;
        public float maxPauseTimeBigMeteor;
        public float minTimeBigMeteor;
        public float maxTimeBigMeteor;
        public float fadeTimeBigMeteor;

        private ISelection selection;
        private Color baseColor;
        private Quaternion navLookRot;
        private Quaternion invNavLookRot;

        private Queue<BaseMeteorLightScript> cachedSimpleMeteorLights;
        private Queue<BaseMeteorLightScript> cachedBigMeteorLights;
        /// <summary>
        /// Each Light is created together with its script and stays mapped to it until that script
        /// is destroyed. UpdateLights and RemoveLightHandler look scripts up here, so a Light
        /// missing from the map makes the indexer throw.
        /// </summary>
        private Dictionary<Light, BaseMeteorLightScript> lightToMeteorLight;
        /// <summary>
        /// Allows at most one big meteor per shower. The entry is removed once that meteor's alpha
        /// reaches 0, which allows the next one.
        /// </summary>
        private Dictionary<Meteor, Light> meteorToBigMeteorLight; // хранит указатель на большой метеор (если есть)
        private Dictionary<Meteor, float> meteorToBigMeteorPauseTime; // хранит оставшееся время ожидания для большого метеора

        private void Start()
        {
            selection = SkyCore.selection;

            // The component's activity follows this store entry, applied once now and again on
            // every state change.
            StoreEntry storeEntry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS");
            StoreChanged(storeEntry);
            storeEntry.StateChanged += StoreChanged;

            cachedSimpleMeteorLights = new Queue<BaseMeteorLightScript>(CACHE_MAX_SIZE);
            cachedBigMeteorLights = new Queue<BaseMeteorLightScript>();
            lightToMeteorLight = new Dictionary<Light, BaseMeteorLightScript>();
            meteorToBigMeteorLight = new Dictionary<Meteor, Light>();
            meteorToBigMeteorPauseTime = new Dictionary<Meteor, float>();
        }

        private void StoreChanged(StoreEntry obj)
        {
            // A selected meteor shower is deselected whenever the item is not bought, while the
            // object is deactivated only in the Stored state.
            if (obj.State != StoreItemState.StoreItemBought && selection.SelectedObjectType == SkyObjectType.MeteorShower)
                selection.SelectedObject = null;
            gameObject.SetActive(obj.State != StoreItemState.Stored);
        }

        void Update()
        {
            // Colour and rotations are cached once per frame before UpdateVisibility, so every
            // shower's lights use the same values.
            baseColor = global::Styles.Instance.ColorByKey("object");
            navLookRot = (Quaternion)SkyCore.navigator.LookRotation();
            // The inverse maps world points into the navigator's view frame for the big-meteor
            // stretch in UpdateLights.
            invNavLookRot = UnityEngine.Quaternion.Inverse(navLookRot);
            UpdateVisibility();
        }

        private BaseMeteorLightScript CreateMeteorLight(bool isBig)
        {
            GameObject meteorLight = (GameObject)GameObject.Instantiate(isBig ? bigMeteorLightPrefab : simpleMeteorLightPrefab);
            var meteorLightScript = meteorLight.GetComponent<BaseMeteorLightScript>();
            return meteorLightScript;
        }

        private BaseMeteorLightScript GetUnusedMeteorLight(bool isBig)
        {
            BaseMeteorLightScript meteorLight;
            var queue = isBig ? cachedBigMeteorLights : cachedSimpleMeteorLights;
            if (queue.Count > 0)
            {
                // A pooled script keeps its Light and map entry, and PrepareForReuse clears
                // per-script state before the light is reconfigured.
                meteorLight = queue.Dequeue();
                meteorLight.gameObject.SetActive(true);
                meteorLight.PrepareForReuse();
            }
            else
            {
                meteorLight = CreateMeteorLight(isBig);
                meteorLight.transform.parent = transform;
                // A new Light is made only for a newly created script, and it is registered so
                // that later lookups from meteor.lights find the script.
                var light = new Light();
                meteorLight.Light = light;
                lightToMeteorLight[light] = meteorLight;
            }
            return meteorLight;
        }

        private void RecycleMeteorLight(BaseMeteorLightScript meteorLight)
        {
            // The pool is chosen by the script's runtime type.
            bool isBig = meteorLight is BigMeteorLightScript;
            var queue = isBig ? cachedBigMeteorLights : cachedSimpleMeteorLights;

            // Past capacity, the pair is unregistered and destroyed; otherwise the script is
            // hidden and kept with its Light for reuse.
            if (queue.Count >= CACHE_MAX_SIZE)
            {
                var light = meteorLight.Light;
                lightToMeteorLight.Remove(light);
                meteorLight.Light = null;
                meteorLight.transform.parent = null;
                Destroy(meteorLight.gameObject);
            }
            else
            {
                meteorLight.gameObject.SetActive(false);
                queue.Enqueue(meteorLight);
            }
        }

        private void UpdateMeteorLight(BaseMeteorLightScript meteorLight)
        {
            meteorLight.LineWidth = lineWidth;
            meteorLight.Color = baseColor;
        }

        private void UpdateVisibility()
        {
            // Shower dates are day offsets from 1 January of the current year, and the
            // neighbouring year starts are needed for showers that cross the new year.
            double day = TimeManager.Instance.JD;
            var date = new AstroDate(day, 0);
            double thisyear = (double)new AstroDate(date.year, 1, 1);
            double nextyear = (double)new AstroDate(date.year + 1, 1, 1);
            double prevyear = (double)new AstroDate(date.year - 1, 1, 1);

            for (int i = 0; i != SkyCore.objects.meteorShowers.Count; ++i)
            {
                var meteor = SkyCore.objects.meteorShowers[i];
                double start = thisyear + meteor.startDay;
                double finish = thisyear + meteor.finishDay;
                
                // A shower that is selected or is InfoState.skyObject stays visible regardless of
                // the date.
                bool isSelected = selection.SelectedObject == meteor || Evrerel.Sky.InfoState.skyObject == meteor;
                if (isSelected)
                {
                    meteor.visible = true;
                }
                else
                {
                    meteor.visible = start <= day && finish > day;
                    // For a shower running past year end, days early in the year also count if
                    // they fall within last year's spillover. For example, with startDay 350,
                    // finishDay 380 and a 365-day previous year, prevyear + 381 is thisyear + 16,
                    // so day thisyear + 10 counts as visible.
                    if (finish > nextyear && !meteor.visible)
                        meteor.visible = ((start <= day && finish > day) || (thisyear <= day && prevyear + meteor.finishDay + 1 >= day));
                }

                UpdateLights(thisyear, ref meteor, isSelected);
            }
        }
        
        void UpdateLights(double currentYear, ref Meteor meteor, bool isSelected)
        {
            // The lights list is created on first use.
            if (meteor.lights == null)
                meteor.lights = new List<Light>();
            Light currentBigMeteorLight;
            // Null when this shower has no big meteor in flight.
            meteorToBigMeteorLight.TryGetValue(meteor, out currentBigMeteorLight);
            // Strength is 1 on the shower's startDay and falls linearly with distance in either
            // direction, while selection forces it to 1. For example, with startDay 100, finishDay
            // 120 and 5 days past the start, strength is 1 − 5/20 = 0.75.
            float strength = isSelected ? 1f : 1f-Mathf.Abs((float)((TimeManager.Instance.JD - (currentYear + meteor.startDay)) / (meteor.finishDay - meteor.startDay)));

            // The value is rounded to the nearest integer and clamped, so a negative strength
            // gives 0. With limit 8 and strength 0.75, (int)6.5 = 6. Any positive strength keeps
            // at least one meteor.
            int currentLimit = Mathf.Clamp((int)(limit * strength + 0.5f), 0, limit);
            if (strength > float.Epsilon && currentLimit == 0)
                currentLimit = 1;
            // For unselected showers with meteors turned off, no new simple meteors are added, but
            // existing lights still move and fade in the loop below.
            if (!States.Meteors.IsUserOn && !isSelected)
                currentLimit = 0;

            if (meteor.visible)
            {
                bool needToAdd = false;
                bool isBigMeteorNeeded = false;
                // Simple meteors are added one per frame until the current limit is reached.
                if (meteor.lights.Count < currentLimit)
                {
                    needToAdd = true;
                }
                else if (currentLimit == limit && currentBigMeteorLight == null)
                {
                    // The per-shower pause counts down only when all allowed meteors are running
                    // and no big meteor exists. A missing entry reads as 0, so the first
                    // big-meteor attempt happens at once.
                    float pauseTime;
                    meteorToBigMeteorPauseTime.TryGetValue(meteor, out pauseTime);
                    pauseTime -= Time.deltaTime;
                    needToAdd = (pauseTime <= 0);
                    if (pauseTime <= 0)
                    {
                        // After each attempt, the pause restarts at a random value between 0 and
                        // maxPauseTimeBigMeteor.
                        pauseTime = UnityEngine.Random.Range(0, maxPauseTimeBigMeteor);
                    }
                    meteorToBigMeteorPauseTime[meteor] = pauseTime;
                    isBigMeteorNeeded = true;
                }
                if (needToAdd)
                {
					float pausedHeight = 0f, pausedRa = 0f, factor = 1f;
					float time;
					if (isBigMeteorNeeded)
					{
						// Random.Range(0, 2) on ints returns 0 or 1, so the sign term is −1 or +1.
						// pausedHeight is later added to RaDecToWorld's right-ascension argument,
						// and pausedRa to its declination argument.
						pausedHeight = UnityEngine.Random.Range(minAngleBigMeteor, maxAngleBigMeteor) * (UnityEngine.Random.Range(0, 2)*2-1) / 15; // чтобы по высоте уменьшить в 15 раз
			            pausedRa = UnityEngine.Random.Range(minAngleBigMeteor, maxAngleBigMeteor) * (UnityEngine.Random.Range(0, 2)*2-1);
			            // Flight time is uniform between the minimum and maximum for big meteors.
			            time = UnityEngine.Random.Range(0, maxTimeBigMeteor - minTimeBigMeteor) + minTimeBigMeteor;
					}
					else
					{
						// Simple meteor offsets grow in proportion to field of view and pixel
						// scale, and the same factor scales the minimum-length check below.
						factor = SkyCore.skyViewer.FieldOfView * 0.01f * Utils.PixelScale(1);
						pausedHeight = UnityEngine.Random.Range(-1f, 1f) * maxAngleSimpleMeteor / 15; // чтобы по высоте уменьшить в 15 раз
			            pausedRa = UnityEngine.Random.Range(-1f, 1f) * maxAngleSimpleMeteor;
			            
			            pausedHeight *= factor;
			            pausedRa *= factor;
			            
			            time = UnityEngine.Random.Range(0, maxTimeSimpleMeteor - minTimeSimpleMeteor) + minTimeSimpleMeteor;
					}
					
		            float startRa = meteor.ra;
                    float startDec = meteor.dec;

                    // Both ends start at the shower's radiant, and only the finish is offset.
                    Vector3 start = (Vector3)SkyUtils.RaDecToWorld(startRa, startDec) * FACTOR;
                    Vector3 finish = (Vector3)SkyUtils.RaDecToWorld(startRa + pausedHeight, startDec + pausedRa) * FACTOR;
                    
                    if (isBigMeteorNeeded)
                    {
                    	// Big meteor ends are taken into the view frame, normalised and pushed
                    	// outward by 1 + (1 − |y|)·STRETCH, so directions near the view's
                    	// horizontal plane move far out. For example, y = 0.5 gives 1 + 0.5·100 =
                    	// 51 times FACTOR, while y = ±1 stays at FACTOR.
                    	start = invNavLookRot * start;
                        start = start.normalized;
                        float sign1 = Mathf.Sign(start.y);
                        start = start * FACTOR * (1f + (1f-sign1*start.y) * BIG_METEOR_TRAJECTORY_STRETCH);
                        start = navLookRot * start;
                        
                        finish = invNavLookRot * finish;
                        finish = finish.normalized;
                        float sign2 = Mathf.Sign(finish.y);
                        finish = finish.normalized * FACTOR * (1f + (1f-sign2*finish.y) * BIG_METEOR_TRAJECTORY_STRETCH);
                        // If the two ends lie on opposite sides of that plane, the finish's y is
                        // mirrored onto the start's side.
                        if (sign2 != sign1)
                        {
                        	finish.y *= -1;
                        }
                        finish = navLookRot * finish;
                    }

                    var delta = finish - start;
                    // The streak begins trajectoryOffsetCoef of the way from start to finish; for
                    // example, 0.25 skips the first quarter.
                    var searchStart = start + delta*trajectoryOffsetCoef;

                    var searchFinish = finish;
                    float dist = (searchFinish - searchStart).magnitude;
                    // Streaks shorter than 64 × factor are not spawned, and factor stays 1 for big
                    // meteors.
                    if (dist > 64*factor)
                    {
		                var meteorLight = GetUnusedMeteorLight(isBigMeteorNeeded);
		
		                var light = meteorLight.Light;
		                light.time = time;
		                // Speed is chosen so the tail covers dist in time seconds. The head is
		                // stepped with a delta stretchCoef times the tail's, so the streak's
		                // length changes as it flies.
		                light.speed = dist / light.time;
		                light.finishPosition = searchFinish;
		                light.startPosition = light.tailPosition = light.headPosition = searchStart;
		                light.tailToTargetDelta = (light.finishPosition - light.headPosition).normalized;
		                light.headToTargetDelta = light.tailToTargetDelta * stretchCoef;
		
		                float value = light.speed * Time.deltaTime;
		                // The head is advanced by one frame's step at spawn, so head and tail do
		                // not start at the same point.
		                MathEx.go_to(ref light.headPosition, light.finishPosition, light.headToTargetDelta * value);
		                light.alpha = 1;
		                meteor.lights.Add(light);
		
		                if (isBigMeteorNeeded)
		                {
		                    // This is recorded so the fade loop uses fadeTimeBigMeteor for it and
		                    // no second big meteor spawns while it lives.
		                    currentBigMeteorLight = light;
		                    meteorToBigMeteorLight[meteor] = currentBigMeteorLight;
		                }
                    }
                }
            }
            else
            {
                // Dropping the pause while the shower is hidden means the next visible period
                // starts with no pending wait.
                meteorToBigMeteorPauseTime.Remove(meteor);
            }
            
            for (int i = 0; i != meteor.lights.Count; ++i)
            {
                var light = meteor.lights[i];
                // Remaining time drops every frame. Faded lights are skipped but stay in the list
                // until RemoveAll below.
                light.time -= Time.deltaTime;
                if (light.alpha <= 0)
                    continue;
                float value = light.speed * Time.deltaTime;
                MathEx.go_to(ref light.tailPosition, light.finishPosition, light.tailToTargetDelta * value);
                MathEx.go_to(ref light.headPosition, light.finishPosition, light.headToTargetDelta * value);

                // Alpha stays 1 until the remaining time drops below the fade time, then falls as
                // a cube. For example, a 0.5 s fade with 0.25 s left gives 0.5³ = 0.125. Once time
                // passes 0, alpha is 0 and the light is removed this frame.
                float alpha = Mathf.Clamp01(light.time / (light == currentBigMeteorLight ? fadeTimeBigMeteor : fadeTimeSimpleMeteor));
                alpha = alpha * alpha * alpha;
                // For unselected showers, an infoFade of 0 zeroes alpha, so their lights are
                // recycled at once.
                if (!isSelected)
                    alpha *= Evrerel.Sky.InfoState.infoFade;
                light.alpha = alpha;
                
                // Each light of this shower must be registered in lightToMeteorLight, or this
                // lookup throws.
                UpdateMeteorLight(lightToMeteorLight[light]);
            }
            // Clearing the big-meteor entry after the meteor fades lets the next one spawn.
            if (currentBigMeteorLight != null && currentBigMeteorLight.alpha <= 0)
            {
                meteorToBigMeteorLight.Remove(meteor);
            }
            if (meteor.lights.Count > 0)
            {
                // RemoveAll calls RemoveLightHandler, which recycles each faded light's script as
                // the light is removed.
                meteor.lights.RemoveAll(RemoveLightHandler);
            }
        }

        private bool RemoveLightHandler(Light light)
        {
            bool ret = light.alpha <= 0;
            if (ret)
                RecycleMeteorLight(lightToMeteorLight[light]);
            return ret;
        }
    }
}
