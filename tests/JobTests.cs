using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Jigsaw.Tests
{
    public class JobTests
    {
        [Fact]
        public void PlayPlacesAPieceAndSaves()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.StartPuzzle();
                Assert.Equal(16, driver.Pieces.Length);
                JigsawPiece piece = driver.SelectedPiece;
                driver.PlaceSelected();
                Assert.True(piece.Placed);
                Assert.True(File.Exists(Path.Combine(driver.ContainerFolder, "Baubles.dat")));
            }
        }
    }
}
