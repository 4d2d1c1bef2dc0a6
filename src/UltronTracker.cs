/*
 * Targeting helper for the secondary skill. While that skill has stock, it searches up to
 * trackerUpdateFrequency times per second for the nearest hurt box, on any team, in a cone along
 * the aim ray, and places an indicator on it. The indicator's visual component is fetched lazily,
 * because its instance may not exist yet. That component is told whether the target shares this
 * body's team, so the reticle can switch between heal and shock looks. GetTrackingTarget exposes
 * the latest result, which the tracking skill definition uses to decide whether the skill can run.
 */
using RoR2;
using System.Linq;
using UnityEngine;

namespace Ultron
{
    public class UltronTracker : MonoBehaviour
	{
		public float maxTrackingDistance = 50f;

		public float maxTrackingAngle = 20f;

		/// <summary>
		/// At 10, a search runs every 0.1 seconds.
		/// </summary>
		public float trackerUpdateFrequency = 10f;

		private HurtBox trackingTarget;

		private TeamComponent teamComponent;

		private InputBankTest inputBank;

		private SkillLocator skillLocator;

		private float trackerUpdateStopwatch;

		/// <summary>
		/// A single search object is reused by every search to avoid allocating a new one each
		/// time.
		/// </summary>
		private readonly BullseyeSearch search = new BullseyeSearch();

		private Indicator indicator;

        private void Awake()
        {
			indicator = new Indicator(gameObject, Plugin.trackerPrefab);
		}
        private void Start()
		{
			inputBank = GetComponent<InputBankTest>();
			skillLocator = GetComponent<SkillLocator>();
			teamComponent = GetComponent<TeamComponent>();
		}

		private UltronTrackerVisual trackerVisual;

		/// <summary>
		/// Waits until the indicator has both a transform and a spawned instance. After the
		/// component is found, the cached reference makes later calls return at once.
		/// </summary>
		private void ValidateIndicator()
        {
            if (trackerVisual)
                return;
                
            if (!indicator.visualizerTransform)
				return;

			if (!indicator.visualizerInstance)
				return;

			trackerVisual = indicator.visualizerInstance.GetComponent<UltronTrackerVisual>();

        }
		public HurtBox GetTrackingTarget()
		{
			return trackingTarget;
		}
		private void OnEnable()
        {
			indicator.active = true;
        }
		private void OnDisable()
		{
			indicator.active = false;
		}
		private void OnDestroy()
		{
			indicator.active = false;
		}

		private void FixedUpdate()
		{
			trackerUpdateStopwatch += Time.fixedDeltaTime;

			if (skillLocator && skillLocator.secondary && skillLocator.secondary.stock > 0)
            {
				if (trackerUpdateStopwatch >= 1f / trackerUpdateFrequency)
				{
					// Subtracting the interval keeps the cadence even. Time that built up while
					// stock was empty lets one search run on each tick until the surplus drains.
					trackerUpdateStopwatch -= 1f / trackerUpdateFrequency;
					Ray aimRay = new Ray(inputBank.aimOrigin, inputBank.aimDirection);
					SearchForTarget(aimRay);
					indicator.targetTransform = trackingTarget ? trackingTarget.transform : null;
				}

				// Between searches, the previous target is kept, and the indicator shows only
				// while it exists.
				indicator.active = trackingTarget;
            }
            else
            {
				indicator.active = false;
            }
		}

		private void SearchForTarget(Ray aimRay)
		{
			// All teams are searched, so both allies and enemies can be picked.
			search.teamMaskFilter = TeamMask.all;
			search.filterByLoS = true;
			search.searchOrigin = aimRay.origin;
			search.searchDirection = aimRay.direction;
			search.sortMode = BullseyeSearch.SortMode.Distance;
			search.maxDistanceFilter = maxTrackingDistance;
			search.maxAngleFilter = maxTrackingAngle;
			search.RefreshCandidates();
			// The body's own object is filtered out after the candidates are refreshed, so the
			// tracker never targets itself.
			search.FilterOutGameObject(gameObject);
			trackingTarget = search.GetResults().FirstOrDefault();

			if (!trackerVisual)
				ValidateIndicator();

			// isHealing is true when the target is on the same team as this body.
			if (trackerVisual && trackingTarget) // Change reticle colors
				trackerVisual.isHealing = trackingTarget.healthComponent.body.teamComponent.teamIndex == teamComponent.teamIndex;
        }
    }
}
