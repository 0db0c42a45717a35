/*
 * Models a grid of hexagonally packed cells, each linked to up to six neighbours, and assigns ball
 * types so that no three same-type cells connect. BallNodeContainer.LoadImage reads a mask texture
 * into the 7×12 Nodes array. It creates a cell for each non-white pixel and links it to cells
 * already made above and to the left, setting the links back on those cells. It then types each
 * cell through TrySetBallType, drawing new types from the container's HardManager until one is
 * accepted.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Packs;
using Assets.Game;


namespace Assets.Infos
{
    public class BallNode
    {
        public BallNode TL;

        public BallNode TR;

        public BallNode L;

        public BallNode R;

        public BallNode BL;

        public BallNode BR;

        /// <summary>
        /// Untyped cells never match in TypesFound, so only cells typed earlier count toward a run.
        /// </summary>
        public BallType? BallType;

        public BallNode()
        {
        }

        /// <summary>
        /// Counts down from remaining through connected same-type cells and returns 0 once that many
        /// are found. Each cell is counted once: visited holds the cells already counted.
        /// </summary>
        private int TypesFound(BallType type, int remaining, HashSet<BallNode> visited)
        {
            // A different type or an already counted cell ends this branch without using up the
            // count.
            if (BallType != type || !visited.Add(this))
            {
                return remaining;
            }
            remaining--;
            if (remaining == 0)
            {
                return remaining;
            }
            // Neighbours are searched depth first in the order TL, TR, L, R, BL, BR, and the count
            // left over is passed from one search to the next.
            remaining = TL == null ? remaining : TL.TypesFound(type, remaining, visited);

            if (remaining == 0)
            {
                return remaining;
            }
            remaining = TR == null ? remaining : TR.TypesFound(type, remaining, visited);

            if (remaining == 0)
            {
                return remaining;
            }
            remaining = L == null ? remaining : L.TypesFound(type, remaining, visited);

            if (remaining == 0)
            {
                return remaining;
            }
            remaining = R == null ? remaining : R.TypesFound(type, remaining, visited);

            if (remaining == 0)
            {
                return remaining;
            }
            remaining = BL == null ? remaining : BL.TypesFound(type, remaining, visited);

            if (remaining == 0)
            {
                return remaining;
            }
            remaining = BR == null ? remaining : BR.TypesFound(type, remaining, visited);

            return remaining;
        }

        /// <summary>
        /// Accepts the type only if fewer than 3 same-type cells are reached from this cell. On
        /// failure the type stays set and the caller draws again.
        /// </summary>
        public bool TrySetBallType(BallType type)
        {
            BallType = type;
            // Example: a cell with no same-type neighbours takes the count from 3 to 2, so 2 is
            // returned and the type is accepted; the cell plus two connected same-type cells
            // reaches 0 and is refused.
            return TypesFound(type, 3, new HashSet<BallNode>()) > 0;
        }
    }

    public class BallNodeContainer
    {
        /// <summary>
        /// The first index is the column and the second is the row.
        /// </summary>
        public BallNode[,] Nodes = new BallNode[7, 12];

        public BallNodeContainer()
        {
        }

        public void LoadImage(BallContainer container, Texture2D texture)
        {
            // Pixels are read mirrored on both axes, so texture row height-1 becomes grid row 0
            // and the right-most pixel column becomes x 0.
            for (var y = 0; y < texture.height; y++)
            {
                bool even = y % 2 == 0;
                for (var x = 0; x < texture.width; x++)
                {
                    var color = texture.GetPixel(texture.width - x - 1, texture.height - y - 1);
                    // Even rows use only even pixel columns and odd rows only odd ones, so each
                    // pair of pixels maps to one cell through x / 2. Example: row 1, pixel 5 gives
                    // column 2.
                    if (even)
                    {
                        if (x % 2 == 1)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (x % 2 == 0)
                        {
                            continue;
                        }
                    }
                    // A white pixel leaves that slot empty, and links to it then stay null.
                    if (color == Color.white)
                    {
                        continue;
                    }

                    var x2 = x / 2;
                    var node = new BallNode();
                    Nodes[x2, y] = node;
                    // Only links to the left and to the row above are made here, and the neighbour
                    // gets the opposite link at the same time, so after the pass every link is
                    // mutual.
                    if (x2 > 0)
                    {
                        node.L = Nodes[x2 - 1, y];
                        if (Nodes[x2 - 1, y] != null)
                        {
                            Nodes[x2 - 1, y].R = node;
                        }
                    }
                    if (even)
                    {
                        // On even rows the upper neighbours are columns x2 - 1 and x2; odd rows
                        // sit half a cell to the right, so their upper neighbours are x2 and x2 +
                        // 1.
                        if (y > 0)
                        {
                            node.TR = Nodes[x2, y - 1];
                            if (Nodes[x2, y - 1] != null)
                            {
                                Nodes[x2, y - 1].BL = node;
                            }
                            if (x2 > 0)
                            {
                                node.TL = Nodes[x2 - 1, y - 1];
                                if (Nodes[x2 - 1, y - 1] != null)
                                {
                                    Nodes[x2 - 1, y - 1].BR = node;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (y > 0)
                        {
                            node.TL = Nodes[x2, y - 1];
                            if (Nodes[x2, y - 1] != null)
                            {
                                Nodes[x2, y - 1].BR = node;
                            }
                            // The last column has no upper right neighbour.
                            node.TR = x2 + 1 < Nodes.GetLength(0) ? Nodes[x2 + 1, y - 1] : null;
                            if (node.TR != null)
                            {
                                node.TR.BL = node;
                            }
                        }
                    }
                }
            }

            for (var y = 0; y < Nodes.GetLength(0); y++)
            {
                for (var x = 0; x < Nodes.GetLength(1); x++)
                {
                    if (Nodes[y, x] != null)
                    {
                        // The loop repeats until a drawn type is accepted, and each attempt sees
                        // only cells typed before it in this column-by-column order.
                        while (!Nodes[y, x].TrySetBallType(container.HardManager.GetNextBall(false)))
                        {
                        }
                    }
                }
            }
        }
    }
}
