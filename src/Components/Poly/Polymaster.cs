/*
 * Runs the game's central spinning polygon: it picks a shape for each level, builds and rotates
 * it, and turns edge hits and misses into progress, scale changes, defeat and restart. Control
 * comes in through OnEvent, which sends global events to hit and degenerate handling, level-up,
 * retry, endless-mode prompts and the touch handlers. Several coroutines share the transform, the
 * override rotationSpeed, scale and GameState, so the Stop* helpers must cancel the old coroutine
 * before a new one is started. Shape lists for both modes are built in Awake, extended on demand
 * by SetPolyTypeForLevel, and realised as meshes by BuildCurrentPoly. BuildEdges then gathers the
 * edges back into Edges. A round moves through DoReset, then Started, then LevelUp or Defeat, then
 * Destroy, and ends either in the Defeated showcase or in a request to restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using UnityEngine;

using Galbetro.Helpers;
using Galbetro.Helpers.Pools;
using static Galbetro.Helpers.Enums;
using static Galbetro.Helpers.Constants;
using Galbetro.Components.Managers;
using Galbetro.Components.Manager;
using Galbetro.Components.UI;
using Galbetro.Data;
using Galbetro.Data.EventData.Gesture;
using Galbetro.Data.Assets;

using Scripts.Galbetro.Data;

namespace Galbetro.Components.Poly
{
	/// <summary>
	/// Assumes one live instance, reachable through Instance, with Polyhedrons[0] assigned in the
	/// inspector. Extra polyhedrons come from the component pool and go back through
	/// ClearPolyhedrons.
	/// </summary>
	public class Polymaster : BaseComponent
	{
		public static Polymaster Instance { get; private set; }

		/// <summary>
		/// The setter refreshes StartLevelText only when the value really changes, so assigning the
		/// same level again does not convert it to a string again. StartLevel is the 1-based
		/// Levels-mode level and is also used to look up custom and multi polys.
		/// </summary>
		public int StartLevel
		{
			get { return _startLevel; }
			set
			{
				if (value != _startLevel)
				{
					_startLevel = value;
					this.StartLevelText = System.Convert.ToString(_startLevel);
				}
			}
		}
		private int _startLevel;
		public string StartLevelText { get; private set; }
		
		public int Level { get; protected set; }
		public int Score { get; protected set; }
		/// <summary>
		/// Built once in Awake from DeathShakeInterval * DeathShakeIterations, so it matches the
		/// shake's length but does not follow later changes to those fields.
		/// </summary>
		public WaitForSeconds WaitDestroy { get; protected set; }
		/// <summary>
		/// Chosen from EndlessSettings or LevelsSettings in Awake and again on every ResetPoly, so
		/// changing the game mode takes effect at the next reset.
		/// </summary>
		public PolySettings CurrentSettings { get; protected set; }

		public GameObject Pivot;

		public PolySettings EndlessSettings;
		public PolySettings LevelsSettings;

		public float LevelStreakRotateSpeed;
		public int PolygramStart;
		public int SteppedPolygramStart;

		/// <summary>
		/// The x part turns a horizontal swipe fraction into yaw degrees and the y part turns a
		/// vertical one into pivot pitch degrees, both used only while Defeated.
		/// </summary>
		public Vector2 DegreePerScreenPercentage;
	
		/// <summary>
		/// The death shake runs DeathShakeIterations back-and-forth moves, each DeathShakeInterval
		/// long, at DeathShakeTimeScale game speed. The piece shrinks by DeathShakeScaleDelta on
		/// each move.
		/// </summary>
		public float DeathShakeInterval;
		public float DeathShakeIterations;
		public float DeathShakePositionDelta;
		public float DeathShakeScaleDelta;
		public float DeathShakeTimeScale;
	
		public float FlipDuration;
		public float StreakFadeDuration;
		public float FadeDuration;
		
		/// <summary>
		/// The number of free misses granted when a retry is accepted during a long losing streak
		/// on the top level; Degenerate uses one per would-be fatal miss.
		/// </summary>
		public int MaxUltraShots;
		public bool UltraMode { get { return ultraShots > 0; } }

		/// <summary>
		/// True when the next hit would reach or continue the regenerate streak and the poly can
		/// still grow; NextHitRegen is the same test without the scale limit.
		/// </summary>
		public bool NextHitStreak { get { return Streak + 1 >= CurrentSettings.RegenerateStreak && scale < CurrentSettings.MaxScale; } }
		public bool Regenerating { get { return Streak >= CurrentSettings.RegenerateStreak; } }
		public bool NextHitRegen { get { return Streak + 1 >= CurrentSettings.RegenerateStreak; } }

		public bool AllowRegen { get { return scale < CurrentSettings.MaxScale; } }
		/// <summary>
		/// Counts how many streak-regenerate hits are left before EdgeHit resets the streak at
		/// MaxStreakRegen.
		/// </summary>
		public int StreaksRemaining { get { return CurrentSettings.MaxStreakRegen - streakRegen; } }
		/// <summary>
		/// Returns int.MaxValue once scale has reached MaxScale, because no further growth is
		/// possible. The value can be zero or negative once the streak has already passed
		/// RegenerateStreak.
		/// </summary>
		public int HitsTillStreak
		{
			get	{ return scale < CurrentSettings.MaxScale ? CurrentSettings.RegenerateStreak - Streak : int.MaxValue; }
		}
		public int Streak { get; private set; }
		public int HitStreak { get; private set; }
		public bool LevelStreak { get; private set; }
		
		/// <summary>
		/// Allows a retry only once per attempt (isRetry) and only when at least
		/// CompletitionForRetry of the sides are hit. It also needs either more than
		/// AttemptsBeforeRetry attempts since the last offer, or a StartLevel high enough with at
		/// most RemainingForGuaranteedRetry edges left.
		/// </summary>
		public bool ShouldAllowRetry
		{
			get
			{
				return !isRetry && EdgesHit >= Constants.Polygon.CompletitionForRetry * CurrentSides &&
					(attemptsSinceRetry > Constants.Polygon.AttemptsBeforeRetry || (StartLevel >= Constants.Polygon.LevelForGuaranteedRetry && (CurrentSides - EdgesHit) <= Constants.Polygon.RemainingForGuaranteedRetry));
			}
		}
		public float TotalRotationSpeed
		{
			get
			{
				// In Endless mode the base speed is lerped by side count and raised by
				// SpeedBoostHits. Mathf.Max then keeps the larger of that value and
				// RotationSpeedMaxCap, so with negative speeds the cap limits how fast it spins.
				// The streak bonus for hits past RegenerateStreak is added after the cap.
				if (Managers.LocalDataHelper.GameMode == GameMode.Endless)
				{
					return
						Mathf.Max(
							CurrentSettings.RotationSpeedMaxCap,
							Mathf.Lerp(CurrentSettings.RotationSpeedMin, CurrentSettings.RotationSpeedMax,CurrentSides / CurrentSettings.PolygramRotationCurve) + SpeedBoostHits * CurrentSettings.SpeedBoostPerHit)
						+ Mathf.Max(0, Streak - CurrentSettings.RegenerateStreak) * CurrentSettings.SpeedBoostPerStreak;
				}
				else
				{
					// A custom poly with a non-zero RotationSpeed uses that speed as is; zero
					// falls through to the side-count rules below.
					if (CurrentPolyType.PolyType == PolyType.CustomPoly && CustomPoly.RotationSpeed != 0) return CustomPoly.RotationSpeed;
					if (CurrentPolyType.PolyType == PolyType.MultiPoly && MultiPolySetting != null)
					{
						// Multi polys take their side count from the first member polyhedron at
						// this level's occurrence, not from CurrentSides. The -360 / (count *
						// DurationPerSideMin) limit keeps at least DurationPerSideMin seconds per
						// side through Mathf.Max.
						var polyCount = MultiPolySetting.MultiPolys[0].GetSides(MultiPolySetting.GetOccurance(StartLevel));
						var maxSpeedForPolyCount = -360 / (polyCount * CurrentSettings.DurationPerSideMin);
						return Mathf.Max(maxSpeedForPolyCount, Mathf.Lerp(CurrentSettings.RotationSpeedMin, CurrentSettings.RotationSpeedMax, polyCount / CurrentSettings.PolygramRotationCurve));
					}
					else if (CurrentSides > 0)
					{
						// Example: 8 sides with DurationPerSideMin 0.5 gives a limit of -360 / 4 =
						// -90 degrees per second, so a lerped speed of -120 is clamped up to -90.
						var maxSpeedForSideCount = -360 / (CurrentSides * CurrentSettings.DurationPerSideMin);
						return Mathf.Max(maxSpeedForSideCount, Mathf.Lerp(CurrentSettings.RotationSpeedMin, CurrentSettings.RotationSpeedMax,CurrentSides / CurrentSettings.PolygramRotationCurve));
					}
					else
						return CurrentSettings.RotationSpeedMin;
				}
			}
		}
		public int Sides { get; private set; }
		/// <summary>
		/// Reads Edges.Count once edges are built and falls back to Sides while Edges is empty.
		/// That happens between Edges.Clear and BuildEdges during resets and level transitions, so
		/// any code there sees the planned side count.
		/// </summary>
		public int CurrentSides { get { return Edges.Count == 0 ? Sides : Edges.Count; } }
		public int EdgesHit { get; private set; }
		public int RemainingEdges { get { return CurrentSides - EdgesHit; } }
		/// <summary>
		/// Multi polys always report 0.5 and ignore the stored random factor; the setter still
		/// stores the value for other shape types.
		/// </summary>
		public float RotationSpeedFactor
		{
			get
			{
				return CurrentPolyType.PolyType == PolyType.MultiPoly ? 0.5f : _rotationSpeedFactor;
			}
			protected set
			{
				_rotationSpeedFactor = value;
			}
		}
		public GameState GameState { get; protected set; }
		
		public List<CustomPoly> CustomPolys;
		
		public List<Polyhedron> Polyhedrons;
		
		public PolyTypeConfig CurrentPolyType { get; private set; }

		/// <summary>
		/// Custom and multi polys carry their own radius; every other type uses the side-count lerp
		/// in PolyRadius.
		/// </summary>
		private float Radius
		{
			get
			{
				switch (CurrentPolyType.PolyType)
				{
					case PolyType.CustomPoly:
						return CustomPoly.Radius;

					case PolyType.MultiPoly:
						return MultiPolySetting.Radius;

					default:
						return PolyRadius;
				}
			}
		}

		private float PolyRadius
		{
			get
			{
				// Grows from RadiusMin at StartSides towards RadiusMax as sides are added;
				// Mathf.Lerp clamps its fraction, so the radius never leaves that range.
				return Mathf.Lerp(CurrentSettings.RadiusMin, CurrentSettings.RadiusMax, (CurrentSides - CurrentSettings.StartSides) / CurrentSettings.PolygramRadiusCurve);
			}
		}

		private float RotationSpeed
		{
			get
			{
				// A non-zero rotationSpeed set by reset, destroy, showcase, spin or collapse
				// animations overrides gameplay speed; only when it is exactly zero does the
				// computed speed apply.
				if (Mathf.Abs(rotationSpeed) > 0) return rotationSpeed;

				return TotalRotationSpeed * RotationSpeedFactor * (CurrentPolyType.PolyType == PolyType.MultiPoly && MultiPolySetting != null ? MultiPolySetting.RotationSpeedMod : 1f);
			}
		}

		protected List<PolyTypeConfig> EndlessPolyTypes;
		protected List<PolyTypeConfig> LevelsPolyTypes;
		
		/// <summary>
		/// All edges of all polyhedrons in Polyhedrons order; CriticalEdges holds indices into this
		/// list, so rebuilding it changes what those indices mean.
		/// </summary>
		protected List<Edge> Edges;
		protected List<Edge> FadingEdges;
		/// <summary>
		/// Endless CriticalEdge mode adds the index of each degenerated edge here, and a later hit
		/// on the same edge removes it; these edges count toward level completion.
		/// </summary>
		protected List<int> CriticalEdges;
		/// <summary>
		/// Stored only when a retry ad is shown, so that RetryAccept can clear the killer mark from
		/// the edge that ended the run.
		/// </summary>
		protected Edge KillerEdge;

		protected Coroutine RotateCoroutine;
		protected Coroutine DefeatCoroutine;
		protected Coroutine SpinCoroutine;
		protected Coroutine ShowcaseCoroutine;
		protected CustomPoly CustomPoly;
		protected MultiPolySetting MultiPolySetting;

		protected StringBuilder NameBuilder = new StringBuilder(30);

		/// <summary>
		/// Every event this component handles in OnEvent; a case added there also needs its type
		/// listed here to be delivered.
		/// </summary>
		private static int[] EventTypes = new int[]
		{
			EventType.EdgeHit,
			EventType.EdgeDegenerate,
			EventType.CriticalEdgeSet,
			EventType.TouchMove,
			EventType.TouchEnd,
			EventType.Tap,
			EventType.LevelUp,
			EventType.Restart,
			EventType.UnlockedRetry,
			EventType.RetryAccept,
			EventType.RetryReject,
			EventType.EndlessAccepted,
			EventType.EndlessDeclined
		};

		/// <summary>
		/// Endless-only speed bonus counter, raised on every hit and cleared by a miss only once it
		/// exceeds SpeedResetHits.
		/// </summary>
		private int SpeedBoostHits;

		/// <summary>
		/// The target uniform scale of the poly; Scale coroutines animate the transform toward it,
		/// and it is kept between MinScale and MaxScale.
		/// </summary>
		private float scale = 1;
		
		private float _rotationSpeedFactor;

		/// <summary>
		/// Running hit total for Endless that misses decrement; Score keeps its highest value.
		/// </summary>
		private int totalEdgesHit;

		private int health;
		private int streakRegen;
		/// <summary>
		/// Incremented on every Levels reset and cleared on level-up or when a retry ad is offered;
		/// ShouldAllowRetry compares it against AttemptsBeforeRetry.
		/// </summary>
		private int attemptsSinceRetry;
		
		/// <summary>
		/// The animation override read by RotationSpeed; the coroutines must leave it at zero to
		/// hand rotation back to gameplay speed.
		/// </summary>
		private float rotationSpeed;
		private float pivotMoveRotation;
		
		private int ultraShots;
		
		private bool isRetry;

		private List<float> SteppedRatios = new List<float>(10);
		/// <summary>
		/// Scratch list refilled by BuildPolyTypesForSides for one side count and read straight
		/// away by BuildPolyTypesForMode.
		/// </summary>
		private List<PolyTypeConfig> PolyTypes = new List<PolyTypeConfig>(10);

		/// <summary>
		/// -1 means no hit yet this level; the first EdgeHit records Time.time, which LevelUp uses
		/// for the perfect-streak timing.
		/// </summary>
		private float firstHitTime;
		
		/// <summary>
		/// The last swipe's yaw speed in degrees per second, kept by OnMove so that OnTouchEnd can
		/// start a fling.
		/// </summary>
		private float touchMoveVelocity;

		public override void SubscribeEvents ()
		{
			EventManager.Global.Subscribe(this,EventTypes);
		}

		/// <summary>
		/// Each event is handled in the frame it is fired; coroutine-based cases only start work
		/// here and finish over later frames.
		/// </summary>
		public override void OnEvent (int eventName, object data)
		{
			switch (eventName)
			{
				case EventType.Restart:
					{
						// DoReset's first frame runs inside StartCoroutine before StopRotate, and
						// Rotate is then restarted so that only one rotation loop drives the
						// transform.
						StartCoroutine(DoReset(EventType.RestartComplete));
						StopRotate();
						this.RotateCoroutine = StartCoroutine(Rotate());
					}
					break;

				case EventType.EdgeHit:
					{
						EdgeHit(data as Edge);
					}
					break;

				case EventType.EdgeDegenerate:
					{
						Degenerate(data as Edge);
					}
					break;

				case EventType.TouchMove:
					{
						OnMove(data as SwipeGestureData);
					}
					break;

				case EventType.TouchEnd:
					{
						OnTouchEnd();	
					}
					break;

				case EventType.Tap:
					{
						OnTap();
					}
					break;

				case EventType.LevelUp:
					{
						StartCoroutine(LevelUp());	
					}
					break;

				case EventType.CriticalEdgeSet:
					{
						BlendHighlight();
					}
					break;

				case EventType.UnlockedRetry:
					{
						// When the endless prompt is shown, the restart waits until
						// CloseEndlessPrompt runs after the player answers.
						if(!PromptEndless())
						{
							Restart();
						}
					}
					break;

				case EventType.RetryReject:
					{
						StartCoroutine(RetryReject());
					}
					break;

				case EventType.RetryAccept:
					{
						GameState = GameState.Started;
						isRetry = true;
						KillerEdge.RemoveKiller();
						EventManager.Global.Fire(EventType.AfterRetryAccept);				
                        // Shake took off DeathShakeIterations * DeathShakeScaleDelta of scale;
                        // adding it back to the current x scale restores the size from before the
                        // shake. Example: 4 moves of 0.05 gives back 0.2.
                        StartCoroutine(Scale(transform.localScale.x + DeathShakeIterations * DeathShakeScaleDelta, 0.15f));	
						
						// Ultra shots are granted only when the player is on their top level with
						// a losing streak longer than LosingStreakBeforeUltraMode.
						if(LocalDataHelper.LosingStreak > Constants.Polygon.LosingStreakBeforeUltraMode && StartLevel == LocalDataHelper.TopLevel)
						{
							EventManager.Global.Fire(EventType.UltraReady);	
							ultraShots = MaxUltraShots;
						}
					}
					break;

				case EventType.EndlessAccepted:
					{
						// The mode is switched before the prompt closes, so the Restart that
						// follows resets into Endless settings.
						LocalDataHelper.GameMode = GameMode.Endless;
						StartCoroutine(CloseEndlessPrompt());
					}
					break;

				case EventType.EndlessDeclined:
					{
						StartCoroutine(CloseEndlessPrompt());
					}
					break;
			}
		}
		
		#region Unity Methods

		protected override void Awake ()
		{
			Instance = this;

			// In Unity, reading .material gives the renderer its own material copy; storing it as
			// sharedMaterial lets pooled polyhedrons, which copy
			// Polyhedrons[0].Renderer.sharedMaterial, share that one copy.
			var meshRenderer = Polyhedrons[0].MeshObject.GetComponent<Renderer>();
		
			meshRenderer.sharedMaterial = meshRenderer.material;

			Edges = new List<Edge>(1000);
			FadingEdges = new List<Edge>(1000);
			CriticalEdges = new List<int>(1000);
			EndlessPolyTypes = new List<PolyTypeConfig>(500);
			LevelsPolyTypes = new List<PolyTypeConfig>(500);

			// The poly starts invisible; the Scale started by DoReset grows it to its playing
			// size.
			transform.localScale = Vector3.zero;

			CurrentSettings = LocalDataHelper.GameMode == GameMode.Endless ? EndlessSettings : LevelsSettings;
			StartLevel = LocalDataHelper.TopLevel;
			
			// Must run after the inspector values exist, and before any Defeat that yields it.
			WaitDestroy = new WaitForSeconds(DeathShakeInterval * DeathShakeIterations);
			
			// Prebuilds 500 levels of shapes for each mode; SetPolyTypeForLevel extends the lists
			// later if a level goes past them.
			BuildPolyTypesForMode(GameMode.Levels,1,500);
			BuildPolyTypesForMode(GameMode.Endless, 1, 500);
		
			base.Awake();
		}

		#endregion

		#region Update Methods

		/// <summary>
		/// Asks every current edge to recompute its colour once a critical edge has been set.
		/// </summary>
		private void BlendHighlight()
		{
			for(var i = 0; i < Edges.Count; i++)
			{
				Edges[i].SetColor();
			}
		}

		private void StopRotate()
		{
			if(RotateCoroutine != null)
			{
				StopCoroutine(RotateCoroutine);
				RotateCoroutine = null;
			}
		}

	    /// <summary>
	    /// Runs until stopped through StopRotate and turns the whole piece about local Y by
	    /// RotationSpeed each frame, so overrides and gameplay speed take effect at once.
	    /// </summary>
	    private IEnumerator Rotate()
	    {
		    while (true)
		    {
			    transform.localRotation =
				    Quaternion.Euler(transform.localRotation.eulerAngles + RotationSpeed * Time.deltaTime * Vector3.up);

			    yield return null;
		    }
        }

		/// <summary>
		/// Thins edges in inverse proportion to scales above 1 so they keep a steady on-screen
		/// width. Example: scale 2 gives thickness 0.5, and any scale of 1 or less gives 1.
		/// </summary>
		private float EdgeThickness(float polyScale)
		{
			return polyScale > 1 ? 1 / polyScale : 1;
        }

		/// <summary>
		/// Width grows from 0.3 to 0.9 as side length goes from 0 to 0.4, and height shrinks from
		/// 1.45 to 1.25 as it goes from 0 to 2; Mathf.Lerp clamps both ends.
		/// </summary>
		private Vector3 EdgeGlowScale(float polySideLength)
		{
			return new Vector3(Mathf.Lerp(0.3f,0.9f,polySideLength / 0.4f),Mathf.Lerp(1.45f,1.25f, polySideLength / 2f),1);
		}

		/// <summary>
		/// Builds each polyhedron's edges at the current scale and adds them in polyhedron order,
		/// so edge indices follow polyhedron order.
		/// </summary>
		private void BuildEdges()
		{
			Edges.Clear();

			for (var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].BuildEdges(this.scale);
				Edges.AddRange(Polyhedrons[i].Edges);
			}
		}

		private void ClearUltraShots()
		{
			if(ultraShots > 0)
			{
                ultraShots = 0;
                EventManager.Global.Fire(EventType.UltraComplete);
            }
		}

		/// <summary>
		/// Moves to the next level: it updates mode-specific progress, fades and scales out the old
		/// edges, then builds and brings in the next shape before play resumes. GameState stays
		/// Transition until the very end, so state-gated input and Home do nothing in between.
		/// </summary>
		private IEnumerator LevelUp()
		{
			EventManager.Global.Fire(EventType.LevelCompleted);
			GameState = GameState.Transition;

			ClearUltraShots();

			for(var i = 0; i < Polyhedrons.Count; i++)
			{
				// Old edge containers are detached so they stay in place and fade out while the
				// polyhedrons are rebuilt under them; they are parented back further down.
				Polyhedrons[i].EdgeContainer.transform.SetParent(null);
			}

			// Perfect means no miss this level and completion within 1.2 full turns of the first
			// hit. Example: at -90 degrees per second one turn takes 4 seconds, so the limit is
			// 4.8 seconds.
			var perfectStreak = LevelStreak && (Time.time - firstHitTime) <= Mathf.Abs(360 / TotalRotationSpeed) * 1.2f;
		
			if(LocalDataHelper.GameMode == GameMode.Endless)
			{
				Level += 1;

				// The growth bonus follows perfect, then streak, then plain completion, and is
				// limited to MaxScale; a zero factor skips the scale animation.
				if (scale < CurrentSettings.MaxScale)
				{
					var bonusScale = perfectStreak ?
							CurrentSettings.PerfectStreakCompleteRegenerateFactor :
							LevelStreak ?
								CurrentSettings.StreakCompleteRegenerateFactor :
								CurrentSettings.CompleteRegenerateFactor;

					if(bonusScale > 0)
					{
						scale = Mathf.Min(this.CurrentSettings.MaxScale, scale + bonusScale);
						StartCoroutine(Scale(scale, 0.15f));
					}
				}
			}
			else
			{
				// The review prompt takes priority over the share event; sharing needs the top
				// level, level 20 or higher, and either a losing streak over 10 or more than 10
				// levels since the last share.
				if(LocalDataHelper.PlayCount >= 30 && LocalDataHelper.OfferReview && !PromptOverlay.Instance.IsShowing)
				{
					LocalDataHelper.OfferReview = false;

					PromptOverlay.Instance.Show(LocalizationManager.Instance.CurrentLocalization.Rate,
						true, EventType.ReviewAccepted, EventType.ReviewDeclined);
				}
				else if(this.StartLevel == LocalDataHelper.TopLevel && this.StartLevel >= 20 && (LocalDataHelper.LosingStreak > 10 || this.StartLevel - LocalDataHelper.LastLevelShared > 10))
				{
					EventManager.Global.Fire(EventType.Share, string.Format(LocalizationManager.Instance.CurrentLocalization.Level, this.StartLevel));
				}

				if (this.StartLevel == LocalDataHelper.TopLevel)
				{
					LocalDataHelper.LosingStreak = 0;
				}

				if(perfectStreak)
				{
					EventManager.Global.Fire(EventType.PerfectStreak);	
				}

				// Going through the StartLevel setter also refreshes StartLevelText; TopLevel only
				// rises and is then flushed to preferences.
				this.StartLevel += 1;
				attemptsSinceRetry = 0;

				if(this.StartLevel > LocalDataHelper.TopLevel)
				{
					LocalDataHelper.TopLevel = this.StartLevel;
				}

				CachedPlayerPrefs.Flush();	
			}

			EventManager.Global.Fire(EventType.LevelStarted);
			
			// FadeEdges copies Edges in its first frame, before BuildEdges below replaces the
			// list.
			StartCoroutine(FadeEdges());

			for (var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].Flip(0);
				// Perfect streaks throw the old edges out farthest (2.5, against 2 for a streak
				// and 1.5 otherwise), and streaks also use a longer flip.
				Polyhedrons[i].ScaleEdge(perfectStreak ? 2.5f : LevelStreak ? 2 : 1.5f, LevelStreak, LevelStreak ? FlipDuration * 0.9f : FlipDuration * 0.5f, LevelStreak);
			}

			// Reset for the new level; Degenerate clears it on the first miss.
			this.LevelStreak = true;

			this.EdgesHit = 0;
			
			this.firstHitTime = -1;
			
			yield return MergeInPoly();

			// Endless counts levels in Level, while Levels mode uses StartLevel as the index.
			if(LocalDataHelper.GameMode == GameMode.Endless)
			{
				SetPolyTypeForLevel(this.Level);
			}
			else
			{
				SetPolyTypeForLevel(this.StartLevel);
			}

			EventManager.Global.Fire(EventType.LevelTransition);
			
			BuildCurrentPoly();

			yield return TransitionInPoly();

			// Puts edge containers back under each mesh and resets their local transform, so new
			// edges line up with the rebuilt shape.
			for(var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].EdgeContainer.transform.SetParent(Polyhedrons[i].MeshObject.transform);
				Polyhedrons[i].EdgeContainer.transform.localPosition = Vector3.zero;
				Polyhedrons[i].EdgeContainer.transform.localScale = Vector3.one;
				Polyhedrons[i].EdgeContainer.transform.localRotation = Quaternion.identity;
			}

			BuildEdges();
			
			// Clearing the override hands rotation back to gameplay speed, with a new random
			// factor for the new level.
			rotationSpeed = 0;
			RotationSpeedFactor = UnityEngine.Random.Range(CurrentSettings.RotationFactorMin, CurrentSettings.RotationFactorMax);

			GameState = GameState.Started;
		}

		/// <summary>
		/// Works on a snapshot of the edges because Edges is rebuilt during the fade. The last
		/// frame's fraction can pass 1, since time is added before it is used.
		/// </summary>
		private IEnumerator FadeEdges()
		{
			FadingEdges.Clear();

			for (var i = 0; i < Edges.Count; i++)
			{
				FadingEdges.Add(Edges[i]);
			}

            var time = 0f;
			var duration = LevelStreak ? StreakFadeDuration : FadeDuration;

			while (time < duration)
			{
				time += Time.deltaTime;

				for(var i = 0; i < FadingEdges.Count; i++)
				{
					FadingEdges[i].FadeTo(time / duration);
				}

				yield return null;
			}

			FadingEdges.Clear();
        }

		/// <summary>
		/// For multi polys, over 0.75 s, the first polyhedron is scaled from its own radius to the
		/// single-poly radius and every member slides to the centre, so the group merges into one
		/// shape. Other types just wait a fixed time.
		/// </summary>
		private IEnumerator MergeInPoly()
		{
			if(CurrentPolyType.PolyType == PolyType.MultiPoly)
			{
				var time = 0f;
				const float duration = 0.75f;

				while(time < duration)
				{
					time += Time.deltaTime;

					Polyhedrons[0].transform.localScale = Mathf.Lerp(1, PolyRadius / MultiPolySetting.MultiPolys[0].Radius, time / duration) * Vector3.one;

					for (var i = 0; i < Polyhedrons.Count; i++)
					{
						Polyhedrons[i].transform.localPosition = Vector3.Lerp(MultiPolySetting.GetPolyPosition(i), Vector3.zero, time / duration);
					}

					yield return null;
				}
			}
			else
			{
				yield return Constants.Wait.Quarter;
			}
		}

		/// <summary>
		/// Reverses MergeInPoly for multi polys: it shrinks the centre member back over 0.75 s,
		/// then aligns and reveals the other members and starts their spins, then slides them out
		/// to their places over 0.25 s.
		/// </summary>
		private IEnumerator TransitionInPoly()
		{
			if (CurrentPolyType.PolyType == PolyType.MultiPoly)
			{
				var time = 0f;
				var duration = 0.75f;

				while (time < duration)
				{
					time += Time.deltaTime;

					Polyhedrons[0].transform.localScale = Mathf.Lerp(PolyRadius / MultiPolySetting.MultiPolys[0].Radius, 1, time / duration) * Vector3.one;

					yield return null;
				}

				// Members after the first copy the first member's rotations so they appear already
				// lined up, and their renderers are turned on only now because BuildCurrentPoly
				// creates them hidden.
				for (var i = 0; i < Polyhedrons.Count; i++)
				{
					if (i > 0)
					{
						Polyhedrons[i].transform.localRotation = Polyhedrons[0].transform.localRotation;
						Polyhedrons[i].MeshObject.transform.localRotation = Polyhedrons[0].MeshObject.transform.localRotation;
						Polyhedrons[i].Renderer.enabled = true;
					}

					// Each member counter-rotates at 0.7 of the overall speed times its own ratio,
					// on top of the parent's turning.
					Polyhedrons[i].Rotate(-0.7f * TotalRotationSpeed * MultiPolySetting.MultiPolys[i].RotationRatio);

				}

				time = 0f;
				duration = 0.25f;

				while (time < duration)
				{
					time += Time.deltaTime;


					for (var i = 0; i < Polyhedrons.Count; i++)
					{
						Polyhedrons[i].transform.localPosition = Vector3.Lerp(Vector3.zero, MultiPolySetting.GetPolyPosition(i), time / duration);
					}

					yield return null;
				}
			}
			else
			{
				yield return Constants.Wait.ThreeQuarter;
			}
		}

		/// <summary>
		/// Places multi poly members in one step, with no animation, for DoReset; single-shape
		/// types need nothing here.
		/// </summary>
		private void PositionPoly()
		{
			if (CurrentPolyType.PolyType == PolyType.MultiPoly)
			{
				for (var i = 0; i < Polyhedrons.Count; i++)
				{
					if (i > 0)
					{
						Polyhedrons[i].transform.localRotation = Polyhedrons[0].transform.localRotation;
						Polyhedrons[i].MeshObject.transform.localRotation = Polyhedrons[0].MeshObject.transform.localRotation;
						Polyhedrons[i].Renderer.enabled = true;
					}

					Polyhedrons[i].transform.localPosition = MultiPolySetting.GetPolyPosition(i);
					Polyhedrons[i].Rotate(-0.7f * TotalRotationSpeed * MultiPolySetting.MultiPolys[i].RotationRatio);

				}

			}
		}

		/// <summary>
		/// Builds meshes for CurrentPolyType. It must run after SetPolyTypeForLevel or ResetPoly,
		/// since it reads CurrentPolyType, StartLevel and Sides.
		/// </summary>
		private void BuildCurrentPoly()
		{
			// Clearing Edges first makes CurrentSides and Radius use the planned Sides, not the
			// old shape's edge count.
			Edges.Clear();

			var sides = 0;
			var radius = 0f;
			CustomPoly = null;

			Polyhedrons[0].transform.localScale = Vector3.one;

			switch (CurrentPolyType.PolyType)
			{
				case PolyType.CustomPoly:
					CustomPoly = CustomPolys.QFind(p => p.Level == StartLevel);
					break;

				case PolyType.MultiPoly:
					// Picks the first setting whose StartLevel has been reached and whose offset
					// is a multiple of LevelInterval. Example: start 10, interval 5 matches levels
					// 10, 15, 20 and so on.
					MultiPolySetting = CurrentSettings.MultiPolySettings.QFind(p => StartLevel >= p.StartLevel && (p.StartLevel - StartLevel) % p.LevelInterval == 0);

					// Takes more polyhedrons from the pool until there is one per member; they
					// share the main material and start hidden at the origin.
					while(Polyhedrons.Count < MultiPolySetting.MultiPolys.Count)
					{
						var polyhedron = ComponentManager.Instance.GetPooledComponent<Polyhedron>(PoolableType.Polyhedron);

						polyhedron.Renderer.sharedMaterial = Polyhedrons[0].Renderer.sharedMaterial;

						polyhedron.transform.SetParent(this.transform);
						polyhedron.transform.localPosition = Vector3.zero;
						polyhedron.transform.localScale = Vector3.one;
						polyhedron.transform.localRotation = Quaternion.identity;

						polyhedron.Renderer.enabled = false;

						Polyhedrons.Add(polyhedron);
					}

					for (var i = 0; i < MultiPolySetting.MultiPolys.Count; i++)
					{
						// Each member has at least 3 sides, and polygram members are made even by
						// adding one. Example: 7 becomes 8.
						sides = Mathf.Max(3, MultiPolySetting.MultiPolys[i].GetSides(MultiPolySetting.GetOccurance(StartLevel)));

						if (MultiPolySetting.MultiPolys[i].PolyType == PolyType.Polygram && sides % 2 == 1) sides++;

						Polyhedrons[i].BuildPoly(new PolyTypeConfig() { PolyType = MultiPolySetting.MultiPolys[i].PolyType }, sides, MultiPolySetting.MultiPolys[i].Radius, null);
					}

					// Multi polys have already built every member, so the shared build loop below
					// is skipped.
					return;

				default:
					// Custom polys leave sides and radius at zero and rely on the CustomPoly
					// object passed to BuildPoly.
					sides = this.CurrentSides;
					radius = this.Radius;

					ClearPolyhedrons();

					break;
			}

			for (var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].BuildPoly(CurrentPolyType, sides, radius, CustomPoly);
			}
        }

		/// <summary>
		/// Trial division from 2 up to the floored square root; numbers below 4 never enter the
		/// loop and return true.
		/// </summary>
		private bool IsPrime(int number)
		{
			var sqrtOfNumber = Mathf.FloorToInt(Mathf.Sqrt(number));

			for(var i = 2; i <= sqrtOfNumber;i++)
			{
				if(number % i == 0) return false;
			}

			return true;
		}

		/// <summary>
		/// Counts custom polys from minLevel up to the current StartLevel, plus the occurrences of
		/// each multi poly setting up to StartLevel; negative spans count as zero.
		/// </summary>
		private int GetSpecialPolyCount(int minLevel, int maxLevel)
		{
			var count = 0;

			if(CurrentSettings.EnableCustomPolys)
			{
				count += this.CustomPolys.QCount(p=> p.Level >= minLevel && p.Level < this.StartLevel);
			}

			if(CurrentSettings.EnableMultiPolys)
			{
				for(var i = 0; i < CurrentSettings.MultiPolySettings.Count; i++)
				{
					count += Mathf.Max(0,Mathf.FloorToInt(((this.StartLevel - CurrentSettings.MultiPolySettings[i].StartLevel) / CurrentSettings.MultiPolySettings[i].LevelInterval)));
				}
			}

			return count;
		}

		/// <summary>
		/// Adds shape entries, one per level, to the mode's list, walking side counts upward from
		/// StartSides or from the side count of the entry before startLevel. The inner loop always
		/// uses up the whole candidate list for a side count, so the list can grow past endLevel.
		/// </summary>
		private void BuildPolyTypesForMode(GameMode gameMode, int startLevel, int endLevel)
		{
			var settings = gameMode == GameMode.Levels ? this.LevelsSettings : this.EndlessSettings;
			var polyTypes = gameMode == GameMode.Levels ? LevelsPolyTypes : EndlessPolyTypes;
			var multiPolySettings = settings.EnableMultiPolys ? settings.MultiPolySettings : null;
			var level = startLevel;
			var newSideIndex = (startLevel == 1 ? settings.StartSides : polyTypes[startLevel -2].Sides);

            while (level <= endLevel)
			{
				BuildPolyTypesForSides(newSideIndex,settings);

                // Before each candidate, a custom poly due at this level and then a multi poly due
                // at the next level each take a level of their own, and the candidate follows
                // them.
                for (var i = 0; i < PolyTypes.Count; i++)
				{
					if(settings.EnableCustomPolys)
					{
						var cp = CustomPolys.QFind(p => p.Level == level);

						if(cp != null)
						{
							polyTypes.Add(PolyTypeConfig.CustomPoly);

							level++;
						}
					}

					if(multiPolySettings != null)
					{
						var mp = multiPolySettings.QFind(p => level >= p.StartLevel && (level - p.StartLevel) % p.LevelInterval == 0);

						if(mp != null)
						{
							polyTypes.Add(PolyTypeConfig.MultiPoly(newSideIndex));

							level++;
						}
					}

					polyTypes.Add(PolyTypes[i]);

					level++;
				}

				// A side count with no candidates adds no levels and simply moves on to the next
				// count.
				newSideIndex++;
			}
		}

		/// <summary>
		/// Levels are 1-based. Asking at or past the end builds at least 100 more levels, starting
		/// from the entry after the last one.
		/// </summary>
		private void SetPolyTypeForLevel(int level)
		{
			var polyTypes = LocalDataHelper.GameMode == GameMode.Levels ? LevelsPolyTypes : EndlessPolyTypes;
			if(level >= polyTypes.Count)
			{
				BuildPolyTypesForMode(LocalDataHelper.GameMode, polyTypes.Count+ 1, level + 100);
			}
			this.CurrentPolyType = polyTypes[level-1];
			this.Sides = this.CurrentPolyType.Sides;
        }

		/// <summary>
		/// Fills PolyTypes with every shape that suits this side count. Fan-style shapes are chosen
		/// by segment count seg and per-segment size hop = sides / seg, and some profiles are
		/// picked at random when the list is built.
		/// </summary>
		private void BuildPolyTypesForSides(int sides, PolySettings settings)
		{
            PolyTypes.Clear();

			// Polygrams need an even side count from PolygramStart up to, but not including,
			// MaxPolygramSides.
			if(sides % 2 == 0 && sides >= PolygramStart && sides < settings.MaxPolygramSides)
			{
				PolyTypes.Add(PolyTypeConfig.Polygram(sides));	
			}

			// seg runs down from sides / 3 and only whole divisors with hop of at least 3 are
			// used, so fan shapes need at least 9 sides. Example: 12 sides tries seg 4 (hop 3) and
			// seg 3 (hop 4).
			var maxSeg = Mathf.FloorToInt(sides / 3);

			for(var seg = maxSeg; seg >= 3; seg--)
			{
				var hop = sides / seg;
				
				if(hop >= 3 && sides % seg == 0)
				{
					if(seg > 3)
					{
						if((seg == 5 && hop > 3) || seg == 7)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = UnityEngine.Random.value > 0.5f ? PolyProfile.Trapezoid : PolyProfile.Triangle});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, Depth = 0.5f});
						}

						if(seg == 10 || seg == 14)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Ripcurl});
						}

						if(seg == 9 || seg == 13)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Taj});
						}

						if(seg == 8 || seg == 12)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail});
						}

						if(seg == 12 || seg == 16)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Cactus});
						}

						if(seg == 13)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Heart});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Katar});
						}

						if(seg == 8)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Castle});
						}

						if((seg == 6 && hop > 3) || seg == 8)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.Bulb});
						}

						if((seg == 8 && hop > 3) || seg == 11)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = UnityEngine.Random.value > 0.5f ? PolyProfile.Trapezoid : PolyProfile.Triangle});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, Depth = 0.5f});
						}

						if(seg == 10)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle});
						}

						if(seg == 12)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail});
						}

						if(seg == 12 || seg == 16)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Ripcurl});
						}

						if(seg == 11 || seg == 15)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Taj});
						}

						if(seg == 14)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Cactus});
						}

						if(seg == 15)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.StellarFan, EdgeCount = seg, PolyProfile = PolyProfile.Katar});
						}

						if(seg == 12 || seg == 16)
						{
							var profile = UnityEngine.Random.value > 0.5f ? PolyProfile.Trapezoid : PolyProfile.Triangle;

							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = profile, SecondPolyProfile = profile, ProfileRatio = 0.3f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Petal, ProfileRatio = 0.3f, Depth = 0.5f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Hammer, ProfileRatio = 0.35f, Depth = 0.5f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Hammer, ProfileRatio = 0.35f});
						}
						
						if(seg == 12 || seg == 16)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Bulb, ProfileRatio = 0.35f, Depth = 0.5f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Bulb, ProfileRatio = 0.5f});
						}

						if(seg == 19)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Ripcurl, ProfileRatio = 0.36f, Depth = 0.5f});
						}

						if(seg == 23)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Ripcurl, ProfileRatio = 0.3f});
						}

						if(seg == 18 || seg == 22)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail, SecondPolyProfile = PolyProfile.Ripcurl, ProfileRatio = 8f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, SecondPolyProfile = PolyProfile.Ripcurl, ProfileRatio = 8f / seg});
						}

						if(seg == 15 || seg == 19)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Taj, ProfileRatio = 6f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Taj, ProfileRatio = 6f / seg, Depth = 0.5f});
						}

						if(seg == 17 || seg == 21)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail, SecondPolyProfile = PolyProfile.Taj, ProfileRatio = 8f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, SecondPolyProfile = PolyProfile.Taj, ProfileRatio = 8f / seg});
						}

						if(seg == 16 || seg == 20)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Castle, ProfileRatio = 0.5f, Depth = 0.5f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Bulb, SecondPolyProfile = PolyProfile.Castle, ProfileRatio = 0.5f});
						}

						if(seg == 16 || seg == 20)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Fishtail, ProfileRatio = 0.5f, Depth = 0.5f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, SecondPolyProfile = PolyProfile.Fishtail, ProfileRatio = 0.5f});
						}

						if(seg == 13)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Bulb, SecondPolyProfile = PolyProfile.Fishtail, ProfileRatio = 0.385f});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Fishtail, ProfileRatio = 0.385f});
						}

						if(seg == 18 || seg == 22)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Cactus, ProfileRatio = 5f / seg });
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Cactus, ProfileRatio = 5f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Bulb, SecondPolyProfile = PolyProfile.Cactus, ProfileRatio = 5f / seg});
						}

						if(seg == 18 || seg == 22)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Katar, ProfileRatio = 5f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Bulb, SecondPolyProfile = PolyProfile.Katar, ProfileRatio = 5f / seg});
						}

						if(seg == 20 || seg == 24)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail, SecondPolyProfile = PolyProfile.Cactus, ProfileRatio = 8f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, SecondPolyProfile = PolyProfile.Cactus, ProfileRatio = 8f / seg});
						}

						if(seg == 18)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Hammer, SecondPolyProfile = PolyProfile.Heart, ProfileRatio = 5f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Heart, ProfileRatio = 5f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Bulb, SecondPolyProfile = PolyProfile.Heart, ProfileRatio = 5f / seg});
						}

						if(seg == 21)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail, SecondPolyProfile = PolyProfile.Heart, ProfileRatio = 8f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, SecondPolyProfile = PolyProfile.Heart, ProfileRatio = 8f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Fishtail, SecondPolyProfile = PolyProfile.Katar, ProfileRatio = 8f / seg});
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.DuoFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, SecondPolyProfile = PolyProfile.Katar, ProfileRatio = 8f / seg});
						}

						if(seg == 20 || seg == 27)
						{
							if(hop > 3)
							{
								var profile = UnityEngine.Random.value > 0.5f ? PolyProfile.Trapezoid : PolyProfile.Triangle;

								PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.TrioFan, EdgeCount = seg, PolyProfile = profile, SecondPolyProfile = profile, ThirdPolyProfile = profile, ProfileRatio = 0.25f, SecondProfileRatio = 0.3f});
								PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.TrioFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = PolyProfile.Petal, ThirdPolyProfile = PolyProfile.Petal, ProfileRatio = 0.25f, SecondProfileRatio = 0.3f, Depth = 0.5f});
							}

							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.TrioFan, EdgeCount = seg, PolyProfile = PolyProfile.LeftFan, SecondPolyProfile = PolyProfile.Petal, ThirdPolyProfile = PolyProfile.RightFan, ProfileRatio = 0.33f, SecondProfileRatio = 0.33f, Depth = 0.5f});
							
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.TrioFan, EdgeCount = seg, PolyProfile = PolyProfile.Petal, SecondPolyProfile = UnityEngine.Random.value > 0.5f ? PolyProfile.Trapezoid : PolyProfile.Triangle, ThirdPolyProfile = PolyProfile.Hammer, ProfileRatio = 0.33f, SecondProfileRatio = 0.33f, Depth = 0.5f});
						}

						if(seg == 28)
						{
							PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.TrioFan, EdgeCount = seg, PolyProfile = PolyProfile.Castle, ProfileRatio = 0.3f, SecondProfileRatio = 0.3f});
						}
					}
					else
					{
						// Exactly three segments make a RazorBlade; for 12 sides, seg 3 adds a
						// RazorBlade.
						PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.RazorBlade, EdgeCount = seg});
					}

					if(seg == 7 && sides < settings.MaxPolygramSides)
					{
						PolyTypes.Add(new PolyTypeConfig() {Sides = sides, PolyType = PolyType.Fan, EdgeCount = seg, PolyProfile = PolyProfile.TriangleSquare});
					}

					// Four segments add a SteppedPolygram below MaxPolygramSides, and a Cog when
					// each segment spans more than 6 sides. Example: 12 sides with seg 4 adds only
					// the SteppedPolygram.
					if(seg == 4)
					{
						if(sides < settings.MaxPolygramSides)
						{
							PolyTypes.Add(new PolyTypeConfig() { Sides = sides, PolyType = PolyType.SteppedPolygram });
						}
						if(hop > 6)
						{
							PolyTypes.Add(new PolyTypeConfig() { Sides = sides, PolyType = PolyType.Cog });
						}
					}

				}
			}

			// A plain polygon is used only when nothing else fits. Example: 11 sides has no
			// divisor from 3 to 3 and gets a polygon if within MaxPolygonSides; if it is too large
			// it gets nothing and is skipped.
			if(PolyTypes.Count == 0 && sides <= settings.MaxPolygonSides)
			{
				PolyTypes.Add(PolyTypeConfig.Polygon(sides));	
			}

			PolyTypes.DeckShuffle();
        }

		#endregion

		#region Flow Methods

		/// <summary>
		/// Endless resets to level 1 with fresh score and streak counters. Levels mode keeps
		/// StartLevel, counts another attempt and looks up the level's shape.
		/// </summary>
		private void ResetPoly()
		{
			CriticalEdges.Clear();

			CurrentSettings = LocalDataHelper.GameMode == GameMode.Endless ? EndlessSettings : LevelsSettings;

			EdgesHit = 0;

			firstHitTime = -1;

			isRetry = false;

			scale = CurrentSettings.DefaultScale;

			if(LocalDataHelper.GameMode == GameMode.Endless)
			{
				CurrentPolyType = EndlessPolyTypes[0];
				Sides = CurrentSettings.StartSides;
				Level = 1;

				Score = 0;
				totalEdgesHit = 0;

				SpeedBoostHits = 0;

				Streak = 0;
				HitStreak = 0;
				streakRegen = 0;
				LevelStreak = true;

				PolyTypes.Clear();

				RotationSpeedFactor = CurrentSettings.RotationFactorMin;
		    }
			else
			{
				attemptsSinceRetry++;
				SetPolyTypeForLevel(this.StartLevel);

				RotationSpeedFactor = UnityEngine.Random.Range(CurrentSettings.RotationFactorMin, CurrentSettings.RotationFactorMax);
			}
		}

		/// <summary>
		/// Starts a new round: it resets state, snaps the transform, grows the scale and builds the
		/// shape at once, then spins down for 0.5 s before building edges and firing completion
		/// events. Play begins in the Started state before edges exist.
		/// </summary>
		private IEnumerator DoReset(int resetEventType)
		{
			GameState = GameState.Started;

			ResetPoly();

			// The pivot is put back to its -90 degree play tilt and only the yaw of the piece is
			// kept, undoing any tilt left from the defeat showcase.
			Pivot.transform.localRotation = Quaternion.Euler(-90, 0, 0);
			transform.localRotation = Quaternion.Euler(0, transform.localRotation.eulerAngles.y, 0);
			transform.localPosition = Vector3.zero;
			
			StartCoroutine(Scale(scale, 0.5f));

			BuildCurrentPoly();
			
			PositionPoly();

			for(var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].SetLightRadius(0.15f,0.15f);
			}

			EventManager.Global.Fire(EventType.ResettingGameBoard);
			
			System.GC.Collect();

			var time = 0f;
			const float duration = 0.5f;

			while (time < duration)
			{
				time += Time.deltaTime;

				// Spin eases from -1000 to 0 degrees per second; at the end the override reaches
				// 0, which hands rotation back to gameplay speed.
				rotationSpeed = Mathf.Lerp(-1000, 0, time / duration);

				yield return null;
			}

			BuildEdges();
			
			EventManager.Global.Fire(EventType.ResetComplete);
			EventManager.Global.Fire(resetEventType);
		}

	    /// <summary>
	    /// For positive targets, edge thickness is applied straight away using EdgeThickness; the
	    /// transform scale is then lerped from its current value over the given duration.
	    /// </summary>
	    private IEnumerator Scale(float target, float duration = 0.15f)
        {
            var targetVector = target * Vector3.one;
            var start = transform.localScale;
            var time = 0f;

			if(target > 0)
			{
				for(var i = 0; i < Edges.Count; i++)
				{
					Edges[i].transform.localScale = Edges[i].transform.localScale.X(EdgeThickness(target));
				}
			}

	        while (time < duration)
            {
                time += Time.deltaTime;

                transform.localScale = Vector3.Lerp(start, targetVector, time / duration);
			    yield return null;
            }
        }

		/// <summary>
		/// Waits for the prompt to hide, then destroys with restart set, which ends in
		/// RequestRestart.
		/// </summary>
		private IEnumerator RetryReject()
		{
			yield return PromptOverlay.Instance.DoHide();

			yield return Destroy(true);
		}

		private void StopDefeat()
		{
			if(DefeatCoroutine != null)
			{
				StopCoroutine(DefeatCoroutine);

				DefeatCoroutine = null;
			}
		}

		/// <summary>
		/// Ends a run. In Levels mode a natural death marks the killer edge, shakes, and then
		/// either offers a rewarded retry ad or destroys and restarts. A user-triggered defeat and
		/// every Endless defeat go to the Defeated showcase.
		/// </summary>
		private IEnumerator Defeat(Edge edge, bool userTriggered = false)
		{
			ClearUltraShots();

			GameState = GameState.Stopped;
            
			EventManager.Global.Fire(EventType.LevelFailed);

			if(LocalDataHelper.GameMode == GameMode.Levels)
			{
				if(StartLevel == LocalDataHelper.TopLevel)
				{
					LocalDataHelper.LosingStreak += 1;
				}

				CachedPlayerPrefs.Flush();

				// Home passes a null edge together with userTriggered, so the edge is never used
				// on this path.
				if(userTriggered)
				{
					yield return Destroy();
				}
				else
				{
					edge.SetKiller();	
					
					yield return Shake();

					Pivot.transform.localPosition = Vector3.zero;

					// When the ad is shown the coroutine ends here with GameState left at Stopped;
					// RetryAccept or RetryReject carries on from there.
					if (ShouldAllowRetry && AdsManager.Instance.ShowIncentivisedAd())
					{
						KillerEdge = edge;
						attemptsSinceRetry = 0;
					}
					else
					{
						yield return Destroy(true);
					}	
				}
			}
			else
			{
				yield return Destroy();
			}
		}

		/// <summary>
		/// Clears edges and shrinks to zero. With restart set it asks for a restart; otherwise it
		/// regrows the bare mesh for the showcase and sets Defeated.
		/// </summary>
		private IEnumerator Destroy(bool restart = false)
		{
			EventManager.Global.Fire(EventType.BeforeDestroy, restart);

			for (var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].ClearEdges();
				Polyhedrons[i].StopRotate();
			}
            
			// Edges.Clear waits until the shrink has finished, so Scale's thickness pass (skipped
			// anyway for a zero target) and CurrentSides still see the old edges during it.
			yield return Scale(0, 0.15f);

			Edges.Clear();

			for (var i = 0; i < Polyhedrons.Count; i++)
			{
				Polyhedrons[i].ClearEdges();
				Polyhedrons[i].SetLightRadius(0.25f, 0.25f);
			}
			
			// A fast override spin for the showcase; Showcase later eases it down to 60.
			rotationSpeed = 1000;

			var time = 0f;
			const float duration = 0.5f;
			var rotationStart = Quaternion.Euler(-90, 0, 0);
			var rotationEnd = Quaternion.Euler(-55, 0, 0);

			if(CurrentPolyType.PolyType == PolyType.CustomPoly)
			{
				transform.localRotation = Quaternion.Euler(CustomPoly.DestroyRotateOffset + transform.localRotation.eulerAngles);
				transform.localPosition = CustomPoly.DestroyPositionOffset;
			}

            for (var i = 0; i < Polyhedrons.Count; i++)
            {
			    Polyhedrons[i].MeshObject.transform.localRotation = Polyhedrons[i].transform.localRotation = Quaternion.identity;
            }
			
			if(!restart)
			{
			    while (time < duration)
			    {
			        time += Time.deltaTime;

	    			// Grows to 2 / Radius, so shapes of any radius fill the same space on screen,
	    			// while the pivot tilts from -90 to -55 degrees.
	    			transform.localScale = Mathf.Lerp(0, (2 / Radius), time / duration) * Vector3.one;
			        Pivot.transform.localRotation = Quaternion.Lerp(rotationStart, rotationEnd, time / duration);

				    yield return null;
			    }

			    GameState = GameState.Defeated;
				
			    StopShowcase();

			    ShowcaseCoroutine = StartCoroutine(Showcase());
			}
			else
			{
				EventManager.Global.Fire(EventType.RequestRestart);
			}
		}

		private void StopShowcase()
		{
			if(ShowcaseCoroutine != null)
			{
				StopCoroutine(ShowcaseCoroutine);
				ShowcaseCoroutine = null;
			}
		}

		/// <summary>
		/// Eases the override spin from 1000 to 60 degrees per second over one second, then sets
		/// pivotMoveRotation to the -55 degree tilt so that drag pitch starts from where the pivot
		/// is.
		/// </summary>
		private IEnumerator Showcase()
		{
			var time = 0f;
			const float duration = 1;

			while (time < duration)
			{
				time += Time.deltaTime;

				rotationSpeed = Mathf.Lerp(1000f, 60, time / duration);

				yield return null;
			}

			pivotMoveRotation = -55;
		}

		private void StopSpin()
		{
			if(SpinCoroutine != null)
			{
				StopCoroutine(SpinCoroutine);
				SpinCoroutine = null;
			}
		}
		/// <summary>
		/// Lerps the override speed between two values; the end value must not be zero if the spin
		/// should keep overriding gameplay speed.
		/// </summary>
		private IEnumerator Spin(float from, float to, float duration)
		{
			var time = 0f;

			while(time < duration)
			{
				time += Time.deltaTime;

				rotationSpeed = Mathf.Lerp(from, to, time / duration);

				yield return null;
			}
        }

        /// <summary>
        /// Slows game time, then moves the piece back and forth with shrinking amplitude while
        /// shrinking its scale. Time.deltaTime is scaled too, so each move lasts DeathShakeInterval
        /// in game time.
        /// </summary>
        protected IEnumerator Shake()
        {
            Time.timeScale = DeathShakeTimeScale;
            
			var iterations = 0;
            var positionDirection = -1f;

            while (iterations < DeathShakeIterations)
            {
                var time = 0f;
                var start = transform.localPosition;

                positionDirection *= -1;
                
				// The direction flips on every move, starting to the right. The amplitude falls
				// from the full delta toward 0.1 of it through float division of the move count,
				// and each move starts where the last one ended.
				var end = start + (positionDirection * DeathShakePositionDelta * Mathf.Lerp(1, 0.1f, iterations / DeathShakeIterations) * Vector3.right);

                var startScale = transform.localScale;
                // Scale loss adds up over the moves; RetryAccept adds the same total back.
                var endscale = transform.localScale - DeathShakeScaleDelta * Vector3.one;

                while (time < DeathShakeInterval)
                {
                    time += Time.deltaTime;

                    transform.localPosition = Vector3.Lerp(start, end, time / DeathShakeInterval);
                    transform.localScale = Vector3.Lerp(startScale, endscale, time / DeathShakeInterval);

                    yield return null;
                }

                iterations++;
            }
            
			transform.localPosition = Vector3.zero;
            // Position and time scale are put back here, so stopping this coroutine early would
            // leave the game slowed.
            Time.timeScale = 1;
        }

		/// <summary>
		/// Counts a hit. In Levels mode it only tracks progress and sends feedback events; in
		/// Endless mode it also drives score, streaks, growth and critical-edge bookkeeping.
		/// </summary>
		protected void EdgeHit(Edge edge)
		{
			if(firstHitTime < 0) firstHitTime = Time.time;

			if(LocalDataHelper.GameMode == GameMode.Levels)
			{
				EdgesHit++;
				
				// Completing the level goes to LevelUp. Otherwise a hit counts as critical when 10
				// or more sides have under 5 left, or fewer sides are over 66% hit. Example: with
				// 6 sides, hits 4 and 5 are critical; with 12 sides, hits 8 to 11. Sound events
				// fire only for shooter index 1.
				if(EdgesHit >= CurrentSides)
				{
					if(edge.HitBullet.ShooterIndex == 1)
						EventManager.Global.Fire(EventType.EdgeShotOut);
					
					EventManager.Global.Fire(EventType.Haptic_Heavy);

					StartCoroutine(LevelUp());
				}
				else if((CurrentSides >=10 && CurrentSides - EdgesHit < 5) || (CurrentSides < 10 && EdgesHit > CurrentSides * 0.66f))
				{
					if(edge.HitBullet.ShooterIndex == 1)
						EventManager.Global.Fire(EventType.EdgeHitCritical);
				}
				else
				{
					if(edge.HitBullet.ShooterIndex == 1)
						EventManager.Global.Fire(EventType.EdgeHitNormal);
				}
			}
			else
			{
				totalEdgesHit++;
				// Score is the highest totalEdgesHit reached, so misses lower the running total
				// but never the score.
				if(totalEdgesHit > Score)
				{
					Score = totalEdgesHit;

					EventManager.Global.Fire(EventType.ScoreChange);
				}

				EdgesHit++;
				Streak++;
				HitStreak++;
				SpeedBoostHits++;
			
			    if(CurrentSettings.Deathmode == Deathmode.CriticalEdge)
			    {
				    // A hit on an edge that had degenerated removes its index from the critical
				    // list.
				    CriticalEdges.QRemove(Edges.QIndexOf(edge));
			    }
			
			    // Critical edges count toward completion, so in CriticalEdge mode a level can end
			    // while some edges are still critical.
			    if(EdgesHit + CriticalEdges.Count >= CurrentSides)
			    {
				    StartCoroutine(LevelUp());	
			    }

			    // Reaching RegenerateStreak exactly fires ultra-ready once; later streak hits skip
			    // this.
			    if(Streak == CurrentSettings.RegenerateStreak)
			    {
				    EventManager.Global.Fire(EventType.Haptic_Heavy);

					EventManager.Global.Fire(EventType.UltraReady);				
			    }

			    if(Streak >= CurrentSettings.RegenerateStreak)
			    {
				    if (scale < CurrentSettings.MaxScale)
				    {
						// Growth per streak hit moves from StreakRegenerateFactor toward
						// MaxStreakRegenerateFactor as the level fills, and is limited to
						// MaxScale.
						scale = Mathf.Min(CurrentSettings.MaxScale, scale + Mathf.Lerp(CurrentSettings.StreakRegenerateFactor, CurrentSettings.MaxStreakRegenerateFactor,(float)EdgesHit / CurrentSides));
					    StartCoroutine(Scale(scale, 0.15f));
					
					    EventManager.Global.Fire(EventType.EdgeHitStreak);
				    }
				    else
				    {
					    EventManager.Global.Fire(EventType.EdgeHitNormal);
				    }

				    streakRegen++;

				    // After MaxStreakRegen regenerate hits the streak starts again from zero and
				    // must be built up anew.
				    if(streakRegen >= CurrentSettings.MaxStreakRegen)
				    {
						EventManager.Global.Fire(EventType.UltraComplete);

					    streakRegen = 0;
					    Streak = 0;
				    }
			    }
				else if(CurrentSettings.RegenerateStreak - Streak <= 5 && scale < CurrentSettings.MaxScale)
			    {
				    EventManager.Global.Fire(EventType.EdgeHitCritical);
			    }
			    else
			    {
				    EventManager.Global.Fire(EventType.EdgeHitNormal);
			    }
			}
		}

		/// <summary>
		/// Handles a missed edge. Instant mode, and critical edges in CriticalEdge mode, are fatal
		/// unless an ultra shot absorbs the miss; other misses cost progress, streaks and scale.
		/// </summary>
		protected void Degenerate(Edge edge)
		{
			if(CurrentSettings.Deathmode == Deathmode.Instant || (CurrentSettings.Deathmode == Deathmode.CriticalEdge && edge.Critical))
			{
				// Each ultra shot absorbs one fatal miss, and the last one fires UltraComplete.
				if(UltraMode)
				{
					ultraShots--;

					if(ultraShots == 0) EventManager.Global.Fire(EventType.UltraComplete);
				}
				else
				{
					DefeatCoroutine = StartCoroutine(Defeat(edge));
				}
			}
			else
			{
				if(Streak >= CurrentSettings.RegenerateStreak)
				{
					EventManager.Global.Fire(EventType.UltraComplete);
				}

                if (CurrentSettings.Deathmode == Deathmode.CriticalEdge)
                {
					// Remembers the edge's index so a second miss on it becomes fatal and a hit on
					// it clears it.
					CriticalEdges.Add(Edges.QIndexOf(edge));
                }
				
				totalEdgesHit--;

				EdgesHit--;
				Streak = 0;
				HitStreak = 0;
				LevelStreak = false;
				streakRegen = 0;

				// Speed boost is lost only once it has built up past SpeedResetHits; smaller
				// boosts survive a miss.
				if(SpeedBoostHits > CurrentSettings.SpeedResetHits) SpeedBoostHits = 0;

				if(scale > CurrentSettings.MinScale)
            	{
	            	// Shrinkage moves from MaxDegenerateFactor at no hits toward DegenerateFactor
	            	// when nearly all edges are hit, and never goes below MinScale.
	            	scale = Mathf.Max(CurrentSettings.MinScale, scale - Mathf.Lerp(CurrentSettings.MaxDegenerateFactor, CurrentSettings.DegenerateFactor, (float)EdgesHit / CurrentSides));

					// In Size death mode reaching MinScale ends the run instead of animating the
					// shrink.
					if(CurrentSettings.Deathmode == Deathmode.Size && scale <= CurrentSettings.MinScale)
	            	{
						 DefeatCoroutine = StartCoroutine(Defeat(edge));
					}
					else
					{
						StartCoroutine(Scale(scale, 0.15f));
					
						EventManager.Global.Fire(EventType.EdgeDegenerateBegin);
					}
				}
			}
		}

		/// <summary>
		/// Keeps only the first polyhedron, centred, and deactivates the rest; the list is walked
		/// from the end so RemoveAt does not shift unvisited entries.
		/// </summary>
		protected void ClearPolyhedrons()
		{
			Polyhedrons[0].transform.localPosition = Vector3.zero;

			for (var i = Polyhedrons.Count - 1; i > 0; i--)
			{
				Polyhedrons[i].Deactivate();
				Polyhedrons.RemoveAt(i);
			}
		}

		#endregion

		#region Touch

		/// <summary>
		/// Works only while Defeated. Vertical drag adds to the stored pivot pitch, horizontal drag
		/// turns the piece, and rotation, spin and defeat coroutines are stopped so they don't
		/// fight the drag.
		/// </summary>
		protected void OnMove(SwipeGestureData touchData)
		{
			if(GameState == GameState.Defeated)
			{
				StopSpin();
				StopRotate();
				StopDefeat();

				pivotMoveRotation += DegreePerScreenPercentage.y * touchData.NormalizedSwipeDelta.y;

				Pivot.transform.localRotation = Quaternion.Euler(pivotMoveRotation * Vector3.right);
				transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + DegreePerScreenPercentage.x * touchData.NormalizedSwipeDelta.x * Vector3.down);

				// Dividing by Time.deltaTime turns this frame's drag into degrees per second for
				// OnTouchEnd.
				touchMoveVelocity = DegreePerScreenPercentage.x * touchData.NormalizedSwipeDelta.x / Time.deltaTime;
			}
        }

		/// <summary>
		/// A release faster than 60 degrees per second starts a fling: it spins from the opposite
		/// of the drag speed, limited to ±1000, down to 60 in the same direction. Example: drag
		/// speed 500 gives -500 to -60 over Lerp(0.25, 2, 0.5) = 1.125 s.
		/// </summary>
		protected void OnTouchEnd()
		{
			if(GameState == GameState.Defeated)
			{
				var absVel = Mathf.Abs(touchMoveVelocity);

				if (absVel > 60)
				{
					var endVel = absVel / touchMoveVelocity;
					var startVel = Mathf.Clamp(-touchMoveVelocity, -1000, 1000);
					
					StopRotate();
					StopSpin();
					
					RotateCoroutine = StartCoroutine(Rotate());
					SpinCoroutine = StartCoroutine(Spin(startVel, endVel * -60, Mathf.Lerp(0.25f, 2, absVel / 1000)));					
				}	
			}
		}

		/// <summary>
		/// Offers endless mode once, in Levels mode past EndlessUnlockLevel, only if no endless
		/// score exists and no prompt is showing; the flag is cleared and flushed first.
		/// </summary>
		protected bool PromptEndless()
		{
			if(!PromptOverlay.Instance.IsShowing && LocalDataHelper.GameMode == GameMode.Levels && LocalDataHelper.TopLevel > Constants.Polygon.EndlessUnlockLevel && LocalDataHelper.TopScore == 0 && LocalDataHelper.NotifyEndless)
			{
				LocalDataHelper.NotifyEndless = false;
				CachedPlayerPrefs.Flush();

				PromptOverlay.Instance.Show(LocalizationManager.Instance.CurrentLocalization.TryEndless,
					false, EventType.EndlessAccepted, EventType.EndlessDeclined);
			
				return true;
			}
			else return false;
		}
		
		protected IEnumerator CloseEndlessPrompt()
		{
			yield return PromptOverlay.Instance.DoHide();

			Restart();
		}

		/// <summary>
		/// Tells listeners first, then resets with PromptRestartComplete as the completion event.
		/// </summary>
		protected void Restart()
		{
			EventManager.Global.Fire(EventType.BeforeRestart);

			StartCoroutine(DoReset(EventType.PromptRestartComplete));
		}

		/// <summary>
		/// Shrinks the piece to nothing while spinning it up, then drops pooled polyhedrons and
		/// asks for a restart.
		/// </summary>
		protected IEnumerator Collapse()
		{
			GameState = GameState.Collapsed;
			EventManager.Global.Fire(EventType.PolyCollapse);
			
			StopRotate();
			
			RotateCoroutine = StartCoroutine(Rotate());

			RotationSpeedFactor = CurrentSettings.RotationFactorMin;

			StartCoroutine(Scale(0, 0.5f));

			var time = 0f;
			const float duration = 0.5f;

			while (time < duration)
			{
				time += Time.deltaTime;

                // The speed is set only in the first half and stops at Lerp(60, -1000, 0.5) =
                // -470, which is kept for the rest of the collapse.
                if (time < duration / 2)
                {
                    rotationSpeed = Mathf.Lerp(60f, -1000, time / duration);
                }

				yield return null;
			}

			ClearPolyhedrons();
			
			EventManager.Global.Fire(EventType.RequestRestart);
		}

		/// <summary>
		/// A tap ends the Defeated showcase: it sets Collapsed at once so more taps do nothing, and
		/// stops the coroutines that would move the transform.
		/// </summary>
		public void OnTap()
		{
			if(GameState == GameState.Defeated)
			{
				GameState = GameState.Collapsed;
			
				StopShowcase();
				StopDefeat();
				StopSpin();
				StopRotate();
				
				StartCoroutine(Collapse());
			}
		}

		/// <summary>
		/// Leaving mid-play counts as a user-triggered defeat; in any other state it does nothing.
		/// </summary>
		public void Home()
		{
			if(GameState == GameState.Started)
			{
				StartCoroutine(Defeat(null, true));
			}
		}

		#endregion
	}
}
