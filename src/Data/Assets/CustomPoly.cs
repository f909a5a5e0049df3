/*
 * An asset describing a custom poly that builds its outline from an imported text file of vertex
 * lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace Galbetro.Data.Assets
{
    public class CustomPoly : ScriptableObject
    {
        public int Level;
        public Mesh CustomMesh;
        public bool Reverse;

        public TextAsset ImportData;
        public float Scale = 1f;
        public float Radius;
        public float RotationSpeed;
        public bool ForceFlat;
        public Vector3 DestroyRotateOffset;
        public Vector3 DestroyPositionOffset;

        public List<Vector3> OutlineVertices;

        private static string[] LineSplit = { "\r\n", "\n", "\r" };
        private static char[] SpaceSplit = { ' ' };

        private static string VerticesHeader = "v";

        /// <summary>
        /// Rebuilds OutlineVertices from ImportData. Each line of exactly four space-separated
        /// tokens starting with "v" becomes a point with x negated, y zeroed when ForceFlat, then
        /// scaled; for example "v 1.5 2 -3" at Scale 2 gives (-3, 4, -6). Other lines, including
        /// lines with doubled spaces, are skipped. The first two points are then swapped and the
        /// list is optionally reversed. Fewer than two points throws.
        /// </summary>
        public void ImportOutline()
        {
            OutlineVertices.Clear();

            // Lines are split on any of the usual line endings, whatever the running platform.
            string[] lines = ImportData.text.Split(LineSplit, System.StringSplitOptions.RemoveEmptyEntries);

            for(int i = 0; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split(SpaceSplit);

                // Parsing uses the invariant culture, so the file must use '.' as the decimal
                // point on every device.
                if(tokens.Length == 4 && tokens[0] == VerticesHeader)
                    OutlineVertices.Add(new Vector3(-float.Parse(tokens[1], CultureInfo.InvariantCulture), ForceFlat ? 0f : float.Parse(tokens[2], CultureInfo.InvariantCulture), float.Parse(tokens[3], CultureInfo.InvariantCulture)) * Scale);
            }

            Vector3 temp = OutlineVertices[0];

            OutlineVertices[0] = OutlineVertices[1];
            OutlineVertices[1] = temp;

            if(Reverse)
                OutlineVertices.Reverse();
        }
    }
}
