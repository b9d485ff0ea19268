/*
 * Builds Unity terrain detail prototypes from terrain parameters and pushes season-dependent
 * detail and grass values into global shader properties. createDetailPrototypes must run before
 * setSeasonParamaters, because it stores the DetailParameters whose snow texture and grass color
 * variation the season call reads. Seasons are applied either directly through setSeasonParamaters
 * or as a blend between two VisualSetups through setTransitionParameters.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class DetailHelper {
		/// <summary>
		/// Property IDs are resolved once, so the per-season calls pass integers instead of hashing
		/// strings each time.
		/// </summary>
		private readonly static int ShaderIdDetailSnowAmount = Shader.PropertyToID("_DetailSnowAmount");
		private readonly static int ShaderIdDetailColorCutoff = Shader.PropertyToID("_DetailColorCutoff");
		private readonly static int ShaderIdDetailSnowTexture = Shader.PropertyToID("_DetailSnowTex");
		private readonly static int ShaderIdGrassColorVariation = Shader.PropertyToID("_GrassColorVariation");
		private readonly static int ShaderIdGrassTint = Shader.PropertyToID("_GrassTint");
		public static readonly Color GrassColor = new Color(0.75f, 0.75f, 0.75f);
		DetailParameters mDetailParameters;

		public DetailHelper() {
		}

		public void init() {

		}

		public DetailPrototype[] createDetailPrototypes(TerrainParameters terrainParameters) {
			// Kept for setSeasonParamaters, which has no other route to the snow texture and grass
			// color variation.
			mDetailParameters = terrainParameters.Details;

			int prototypeCount = terrainParameters.Details.DetailPrototypes.Length;

			DetailPrototype[] prototypes = new DetailPrototype[prototypeCount];

			// The output keeps the same order and length as the configured prototype parameters,
			// so index i here matches index i of the configured prototypes elsewhere.
			for (int i = 0; i < prototypes.Length; i++) {
				prototypes [i] = createDetailPrototype(terrainParameters.Details.DetailPrototypes[i]);
			}

			return prototypes;
		}

		DetailPrototype createDetailPrototype(DetailPrototypeParameters detailPrototypeParameters) {
			DetailPrototype detailPrototype = new DetailPrototype();

			UnityEngine.Object obj = detailPrototypeParameters.Asset;

			if (obj == null) {
				throw new Exception ("Could not find detail asset: " + detailPrototype.prototypeTexture);
			}

			detailPrototype.maxWidth = detailPrototypeParameters.WidthRange.Max;
			detailPrototype.minWidth = detailPrototypeParameters.WidthRange.Min;
			detailPrototype.maxHeight = detailPrototypeParameters.HeightRange.Max;
			detailPrototype.minHeight = detailPrototypeParameters.HeightRange.Min;

			// A Texture2D asset becomes a grass-rendered detail tinted with GrassColor. Any other
			// asset is cast to GameObject and drawn as a vertex-lit mesh, so an asset of another
			// type makes the cast throw InvalidCastException.
			if (obj is Texture2D) {
				detailPrototype.prototypeTexture = (Texture2D)obj;
				detailPrototype.renderMode = DetailRenderMode.Grass;
				detailPrototype.usePrototypeMesh = false;
				detailPrototype.bendFactor = 1f;
				detailPrototype.healthyColor = GrassColor;
				detailPrototype.dryColor = GrassColor;
			} else {
				detailPrototype.prototype = (GameObject)obj;
				detailPrototype.renderMode = DetailRenderMode.VertexLit;
				detailPrototype.usePrototypeMesh = true;
				detailPrototype.healthyColor = Constants.ColorWhite;
				detailPrototype.dryColor = Constants.ColorWhite;
			}

			// Applied after the branch, so Billboard overrides the render mode chosen above for
			// either asset kind.
			if (detailPrototypeParameters.Billboard) {
				detailPrototype.renderMode = DetailRenderMode.GrassBillboard;
			}

			detailPrototype.noiseSpread = 0.0f;

			return detailPrototype;
		}

		/// <summary>
		/// Blends the two seasons. Both Lerp calls clamp transition to 0..1, so 0 gives
		/// previousSeason and 1 gives season; for example, snow amounts 0 and 1 at transition 0.25
		/// give 0.25. The snow texture and color variation are not touched here and keep whatever
		/// setSeasonParamaters last set.
		/// </summary>
		public void setTransitionParameters(VisualSetup previousSeason, VisualSetup season, float transition) {
			Shader.SetGlobalFloat(ShaderIdDetailSnowAmount, Mathf.Lerp(previousSeason.DetailSnowAmount, season.DetailSnowAmount, transition));
			Shader.SetGlobalColor(ShaderIdDetailColorCutoff, Color.Lerp(previousSeason.getDetailCutoff(), season.getDetailCutoff(), transition));
			Shader.SetGlobalColor(ShaderIdGrassTint, Color.Lerp(previousSeason.GrassTint, season.GrassTint, transition));
		}

		public void setSeasonParamaters(VisualSetup season) {
			Shader.SetGlobalFloat(ShaderIdDetailSnowAmount, season.DetailSnowAmount);
			Shader.SetGlobalColor(ShaderIdDetailColorCutoff, season.getDetailCutoff());
			Shader.SetGlobalColor(ShaderIdGrassTint, season.GrassTint);
			Shader.SetGlobalTexture(ShaderIdDetailSnowTexture, mDetailParameters.DetailSnowTexture);
			Shader.SetGlobalColor(ShaderIdGrassColorVariation, mDetailParameters.GrassColorVariation);
		}
	}
}
