using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Helpers;
using UnityEngine;
using Xunit;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Tests
{
    public class PolyTests
    {
        [Fact]
        public void RoundStartBuildsTheLevelPolyAndShowsTheMenu()
        {
            var game = new Game().Ready();
            Assert.Equal(PolyType.Polygon, Polymaster.Instance.CurrentPolyType.PolyType);
            Assert.Equal(3, Game.Edges.Count);
            game.Frames(40);
            Assert.Equal(1f, Host.FindAll<MenuOverlay>()[0].GetComponent<OverlayGroup>().CanvasGroup.alpha);
        }
    }
}
