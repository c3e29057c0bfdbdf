using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace Geo3D {
    /// <summary>
    /// Classe permettant de créer une grille de fond de scene.
    /// </summary>
    public class Grid {
        public List<int> divisionX;             //Graduation en X
        public List<int> divisionY;             //Graduation en Y
        public List<int> divisionZ;             //Graduation en Z

        public List<float> nDivisionX;          //Graduation normalize
        public List<float> nDivisionY;          //Graduation normalize
        public List<float> nDivisionZ;          //Graduation normalize

        public Vector3 max;                     //Valeurs max de la grille
        public Vector3 min;                     //Valeurs min de la grille
        public Vector3 nmax;                    //Valeurs max normalisees
        public Vector3 nmin;                    //Valeurs min normalisees

        //Donnees relatives au rendu de la grille
        private CustomVertex.PositionColored[] grid;
        private CustomVertex.PositionColored[] graduation2D;
        private CustomVertex.PositionColored[] graduation3D;
        private Mesh[] descriptionX;
        private Mesh[] descriptionY;
        private Mesh[] descriptionZ;
        private Vector2[] descriptionSizeX;
        private Vector2[] descriptionSizeY;
        private Vector2[] descriptionSizeZ;
        private Material material;

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="max">coordonnees des extremits dans le repere util.</param>
        /// <param name="min">coordonnees des extremits dans le repere util.</param>
        /// <param name="nmax">coordonnees des extremits dans le repere d'affichage.</param>
        /// <param name="nmin">coordonnees des extremits dans le repere d'affichage.</param>
        public Grid(Vector3 max, Vector3 min, Vector3 nmax, Vector3 nmin) {
            // Every list is created empty here so that InitializeGrid can append to it.
            // InitializeGrid only adds entries, so call ClearGrid first when rebuilding, or the
            // ticks will appear twice.
            divisionX = new List<int>();
            divisionY = new List<int>();
            divisionZ = new List<int>();
            nDivisionX = new List<float>();
            nDivisionY = new List<float>();
            nDivisionZ = new List<float>();

            // Each of the four bounds is copied into a new vector, so the grid keeps its own
            // values for the extents.
            this.max = new Vector3(max.X, max.Y, max.Z);
            this.min = new Vector3(min.X, min.Y, min.Z);
            this.nmax = new Vector3(nmax.X, nmax.Y, nmax.Z);
            this.nmin = new Vector3(nmin.X, nmin.Y, nmin.Z);
        }

        //--------------------------------------------------
        // Methodes
        //--------------------------------------------------

        /// <summary>
        /// Reinitialise la grille
        /// </summary>
        public void ClearGrid() {
            divisionX.Clear();
            divisionY.Clear();
            divisionZ.Clear();
            nDivisionX.Clear();
            nDivisionY.Clear();
            nDivisionZ.Clear();
            // ClearMeshGrid reads the description arrays, and those are only created in
            // PrepareGrid. Calling ClearGrid before PrepareGrid has run therefore dereferences
            // null arrays.
            ClearMeshGrid();
        }

        /// <summary>
        /// Initialisation de la grille.
        /// </summary>
        public void InitializeGrid() {
            //On cree nos graduations
            divideRange(min.X, max.X, divisionX);
            divideRange(min.Y, max.Y, divisionY);
            divideRange(min.Z, max.Z, divisionZ);

            //On normalise nos graduations
            for (int i = 0; i < divisionX.Count; i++) {
                // Maps each tick value linearly from [min, max] to [nmin, nmax]. With min.X=0,
                // max.X=100, nmin.X=-1, nmax.X=1, the tick 50 maps to 0. If max equals min the
                // division is by zero and every entry becomes NaN or infinity.
                nDivisionX.Add((((divisionX[i] - min.X) / (max.X - min.X)) * (nmax.X - nmin.X)) + nmin.X);
            }

            for (int i = 0; i < divisionY.Count; i++) {
                nDivisionY.Add((((divisionY[i] - min.Y) / (max.Y - min.Y)) * (nmax.Y - nmin.Y)) + nmin.Y);
            }

            for (int i = 0; i < divisionZ.Count; i++) {
                nDivisionZ.Add((((divisionZ[i] - min.Z) / (max.Z - min.Z)) * (nmax.Z - nmin.Z)) + nmin.Z);
            }
        }

        /// <summary>
        /// On precalcul les descriptions de graduation de la grillle.
        /// </summary>
        /// <param name="device">device d'affichage.</param>
        /// <param name="superiority">Superiorité en Z.</param>
        /// <param name="color">Couleur des axes de la caméra.</param>
        public void PrepareGrid(Device device, float superiority, Color color) {
            //Nombre Permettant de prevoir l'espace memoire necessaire
            int nb = 12;
            // Every array below is sized from the current tick counts, so InitializeGrid must run
            // before this method.
            int sizeDivX = divisionX.Count;
            int sizeDivY = divisionY.Count;
            int sizeDivZ = divisionZ.Count;

            //Initialisation des élements contenant la description de la grille.
            System.Drawing.Font font = new System.Drawing.Font("Courier New", 1, FontStyle.Bold);
            material = new Microsoft.DirectX.Direct3D.Material();
            material.Emissive = color;
            // These arrays are replaced without disposing the meshes they held. UpdateGrid calls
            // ClearMeshGrid first for that reason.
            descriptionX = new Mesh[sizeDivX];
            descriptionY = new Mesh[sizeDivY];
            descriptionZ = new Mesh[sizeDivZ];
            descriptionSizeX = new Vector2[sizeDivX];
            descriptionSizeY = new Vector2[sizeDivY];
            descriptionSizeZ = new Vector2[sizeDivZ];
            // Twelve box edges, each drawn as two vertices of a LineList, give 24 vertices.
            grid = new CustomVertex.PositionColored[nb * 2];

            //On calcule la grille 3D
            float minusX = nmin.X - 0.01f;
            float plusX = nmax.X + 0.01f;
            float minusY = nmin.Y - 0.01f / superiority;
            float plusY = nmax.Y + 0.01f / superiority;
            float minusZ = nmin.Z - 0.01f / superiority;
            float plusZ = nmax.Z + 0.01f / superiority;

            // Vertices 0 to 7 are the four edges of the face at plusZ, taken in pairs.
            grid[0].X = minusX;
            grid[0].Y = minusY;
            grid[0].Z = plusZ;
            grid[0].Color = color.ToArgb();

            grid[1].X = plusX;
            grid[1].Y = minusY;
            grid[1].Z = plusZ;
            grid[1].Color = color.ToArgb();
            
            grid[2].X = plusX;
            grid[2].Y = minusY;
            grid[2].Z = plusZ;
            grid[2].Color = color.ToArgb();
            
            grid[3].X = plusX;
            grid[3].Y = plusY;
            grid[3].Z = plusZ;
            grid[3].Color = color.ToArgb();
            
            grid[4].X = plusX;
            grid[4].Y = plusY;
            grid[4].Z = plusZ;
            grid[4].Color = color.ToArgb();
            
            grid[5].X = minusX;
            grid[5].Y = plusY;
            grid[5].Z = plusZ;
            grid[5].Color = color.ToArgb();
            
            grid[6].X = minusX;
            grid[6].Y = plusY;
            grid[6].Z = plusZ;
            grid[6].Color = color.ToArgb();
            
            grid[7].X = minusX;
            grid[7].Y = minusY;
            grid[7].Z = plusZ;
            grid[7].Color = color.ToArgb();
            
            // Vertices 8 to 15 are the four edges of the face at minusZ.
            grid[8].X = minusX;
            grid[8].Y = minusY;
            grid[8].Z = minusZ;
            grid[8].Color = color.ToArgb();
            
            grid[9].X = plusX;
            grid[9].Y = minusY;
            grid[9].Z = minusZ;
            grid[9].Color = color.ToArgb();
            
            grid[10].X = plusX;
            grid[10].Y = minusY;
            grid[10].Z = minusZ;
            grid[10].Color = color.ToArgb();
            
            grid[11].X = plusX;
            grid[11].Y = plusY;
            grid[11].Z = minusZ;
            grid[11].Color = color.ToArgb();
            
            grid[12].X = plusX;
            grid[12].Y = plusY;
            grid[12].Z = minusZ;
            grid[12].Color = color.ToArgb();
            
            grid[13].X = minusX;
            grid[13].Y = plusY;
            grid[13].Z = minusZ;
            grid[13].Color = color.ToArgb();
            
            grid[14].X = minusX;
            grid[14].Y = plusY;
            grid[14].Z = minusZ;
            grid[14].Color = color.ToArgb();
            
            grid[15].X = minusX;
            grid[15].Y = minusY;
            grid[15].Z = minusZ;
            grid[15].Color = color.ToArgb();

            // Vertices 16 to 23 are the four edges that join the two faces in Z.
            grid[16].X = minusX;
            grid[16].Y = minusY;
            grid[16].Z = plusZ;
            grid[16].Color = color.ToArgb();

            grid[17].X = minusX;
            grid[17].Y = minusY;
            grid[17].Z = minusZ;
            grid[17].Color = color.ToArgb();

            grid[18].X = plusX;
            grid[18].Y = minusY;
            grid[18].Z = plusZ;
            grid[18].Color = color.ToArgb();

            grid[19].X = plusX;
            grid[19].Y = minusY;
            grid[19].Z = minusZ;
            grid[19].Color = color.ToArgb();

            grid[20].X = plusX;
            grid[20].Y = plusY;
            grid[20].Z = plusZ;
            grid[20].Color = color.ToArgb();

            grid[21].X = plusX;
            grid[21].Y = plusY;
            grid[21].Z = minusZ;
            grid[21].Color = color.ToArgb();

            grid[22].X = minusX;
            grid[22].Y = plusY;
            grid[22].Z = plusZ;
            grid[22].Color = color.ToArgb();

            grid[23].X = minusX;
            grid[23].Y = plusY;
            grid[23].Z = minusZ;
            grid[23].Color = color.ToArgb();

            //On initialise les graduation
            int indice = 0;
            // In 2D mode each X tick and each Y tick is one two-vertex segment.
            graduation2D = new CustomVertex.PositionColored[(sizeDivX * 2) + (sizeDivY * 2)];
            for (int i = 0; i < sizeDivX; i++) {
                // This repeats the normalization from InitializeGrid. Both must stay the same,
                // because the labels are placed from nDivisionX while the tick marks use this
                // value.
                float posX = (((divisionX[i] - min.X) / (max.X - min.X)) * (nmax.X - nmin.X)) + nmin.X;
                graduation2D[indice].X = posX;
                graduation2D[indice].Y = plusY;
                graduation2D[indice].Z = plusZ;
                graduation2D[indice].Color = color.ToArgb();
                indice++;

                graduation2D[indice].X = posX;
                graduation2D[indice].Y = plusY + 0.03f;
                graduation2D[indice].Z = plusZ;
                graduation2D[indice].Color = color.ToArgb();
                indice++;

                //On initialise les éléments contenant les descriptions des graduations
                GlyphMetricsFloat[] descX;
                // The font has size 1, so glyph metrics come out in font units. RenderGrid scales
                // them by its size factor.
                descriptionX[i] = Mesh.TextFromFont(device, font, Convert.ToString(divisionX[i]), 0, 0, out descX);
                descriptionSizeX[i] = computeMeshSize(descX);
            }

            for (int i = 0; i < sizeDivY; i++) {
                float posY = (((divisionY[i] - min.Y) / (max.Y - min.Y)) * (nmax.Y - nmin.Y)) + nmin.Y;
                graduation2D[indice].X = minusX;
                graduation2D[indice].Y = posY;
                graduation2D[indice].Z = plusZ;
                graduation2D[indice].Color = color.ToArgb();
                indice++;

                graduation2D[indice].X = minusX - 0.03f;
                graduation2D[indice].Y = posY;
                graduation2D[indice].Z = plusZ;
                graduation2D[indice].Color = color.ToArgb();
                indice++;

                GlyphMetricsFloat[] descY;
                descriptionY[i] = Mesh.TextFromFont(device, font, Convert.ToString(divisionY[i]), 0, 0, out descY);
                descriptionSizeY[i] = computeMeshSize(descY);
            }
            
            //Pour la troisieme dimension
            indice = 0;
            // In 3D mode X and Y get a tick on two opposite box edges, 4 vertices each, while Z
            // gets a single tick of 2 vertices.
            graduation3D = new CustomVertex.PositionColored[(sizeDivX*4) + (sizeDivY*4) + (sizeDivZ*2)];
            for (int i = 0; i < sizeDivX; i++) {
                float posX = (((divisionX[i] - min.X) / (max.X - min.X)) * (nmax.X - nmin.X)) + nmin.X;
                graduation3D[indice].X = posX;
                graduation3D[indice].Y = minusY;
                graduation3D[indice].Z = minusZ;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                graduation3D[indice].X = posX;
                graduation3D[indice].Y = minusY;
                // The tick length is divided by superiority, like the margins, so it keeps its
                // size after Z is stretched.
                graduation3D[indice].Z = minusZ + 0.05f/superiority;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                graduation3D[indice].X = posX;
                graduation3D[indice].Y = plusY;
                graduation3D[indice].Z = minusZ;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                graduation3D[indice].X = posX;
                graduation3D[indice].Y = plusY;
                graduation3D[indice].Z = minusZ + 0.05f/superiority;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                //Initialisation de la description
                GlyphMetricsFloat[] desc;
                // This replaces the mesh created for the same index in the 2D loop, so that one
                // is freed first.
                descriptionX[i].Dispose();
                descriptionX[i] = Mesh.TextFromFont(device, font, Convert.ToString(divisionX[i]), 0, 0, out desc);
                descriptionSizeX[i] = computeMeshSize(desc);
            }

            for (int i = 0; i < sizeDivY; i++) {
                float posY = (((divisionY[i] - min.Y) / (max.Y - min.Y)) * (nmax.Y - nmin.Y)) + nmin.Y;
                graduation3D[indice].X = minusX;
                graduation3D[indice].Y = posY;
                graduation3D[indice].Z = minusZ;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                graduation3D[indice].X = minusX;
                graduation3D[indice].Y = posY;
                graduation3D[indice].Z = minusZ + 0.05f / superiority;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                graduation3D[indice].X = plusX;
                graduation3D[indice].Y = posY;
                graduation3D[indice].Z = minusZ;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                graduation3D[indice].X = plusX;
                graduation3D[indice].Y = posY;
                graduation3D[indice].Z = minusZ + 0.05f / superiority;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                GlyphMetricsFloat[] desc;
                descriptionY[i].Dispose();
                descriptionY[i] = Mesh.TextFromFont(device, font, Convert.ToString(divisionY[i]), 0, 0, out desc);
                descriptionSizeY[i] = computeMeshSize(desc);
            }
            
            for (int i = 0; i < sizeDivZ; i++) {
                float posZ = (((divisionZ[i] - min.Z) / (max.Z - min.Z)) * (nmax.Z - nmin.Z)) + nmin.Z;
                graduation3D[indice].X = minusX;
                graduation3D[indice].Y = minusY;
                graduation3D[indice].Z = posZ;
                graduation3D[indice].Color = color.ToArgb();
                indice++;
                
                graduation3D[indice].X = minusX + 0.05f;
                graduation3D[indice].Y = minusY;
                graduation3D[indice].Z = posZ;
                graduation3D[indice].Color = color.ToArgb();
                indice++;

                GlyphMetricsFloat[] desc;
                descriptionZ[i] = Mesh.TextFromFont(device, font, Convert.ToString(divisionZ[i]), 0, 0, out desc);
                descriptionSizeZ[i] = computeMeshSize(desc);
            }
            font.Dispose();
        }

        /// <summary>
        /// Methode permettant de dessiner la grille.
        /// </summary>
        /// <param name="device">Device d'affichage.</param>
        /// <param name="superiority">Superiorité en Z.</param>
        /// <param name="mode">Mode d'affichage de la grille.</param>
        public void RenderGrid(Device device, float superiority, int mode) {
            //On affiche la grille et les graduations en 3D
            device.RenderState.Lighting = false;
            device.Material = material;
            // The caller's world matrix is saved so that every label transform can be built on top
            // of it and restored at the end.
            Matrix baseMatrix = device.Transform.World;
            device.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;
            // For a LineList the primitive count is the vertex count divided by two.
            device.DrawUserPrimitives(PrimitiveType.LineList, grid.Length / 2, grid);
            // Modes 0 and 3 draw the 3D ticks and modes 1 and 2 draw the 2D ticks. Any other mode
            // draws only the box.
            if (mode == 0 || mode == 3)
                device.DrawUserPrimitives(PrimitiveType.LineList, graduation3D.Length / 2, graduation3D);
            if(mode == 1 || mode == 2)
                device.DrawUserPrimitives(PrimitiveType.LineList, graduation2D.Length / 2, graduation2D);

            //On affiche les descriptions
            float size = 0.05f;
            // Lighting is switched on for the text meshes so that the emissive material color
            // shows on them.
            device.RenderState.Lighting = true;

            //On affiche les descriptions des axes X
            for (int i = 0; i < descriptionX.Length; i++) {
                if (mode == 0 || mode == 3) {
                    // The label is scaled in font units, shrunk in Y to cancel the Z stretch, and
                    // turned 90° about X so that it lies in a vertical plane.
                    device.Transform.World = Matrix.Scaling(size, size / superiority, size) * Matrix.RotationX((float)Math.PI / 2);
                    // The label is centered on its tick by moving it left by half the scaled text
                    // width. For a width of 2 and size 0.05, that shift is 0.05.
                    device.Transform.World *= Matrix.Translation(nDivisionX[i] - ((descriptionSizeX[i].X / 2) * size), nmin.Y - 0.02f, nmin.Z - (1 / superiority) * size - size*0.01f);
                }
                if (mode == 1 || mode == 2) {
                    device.Transform.World = Matrix.Scaling(size, size, size);
                    device.Transform.World *= Matrix.Translation(nDivisionX[i] - ((descriptionSizeX[i].X / 2) * size), nmax.Y + 0.05f, nmin.Z - (1 / superiority) * size - 0.01f);
                }
                device.Transform.World *= baseMatrix;
                descriptionX[i].DrawSubset(0);
            }

            //On affiche les descriptions des axes Y
            for (int i = 0; i < descriptionY.Length; i++) {
                if (mode == 0 || mode == 3) {
                    device.Transform.World = Matrix.Scaling(size, size / superiority, size);
                    device.Transform.World *= Matrix.RotationY((float)Math.PI / 2);
                    device.Transform.World *= Matrix.RotationX((float)Math.PI / 2);
                    device.Transform.World *= Matrix.Translation(nmax.X, nDivisionY[i] - (((descriptionSizeY[i].X / 2)) * size), nmin.Z - (1 / superiority) * size - size*0.01f);
                }
                if (mode == 1 || mode == 2) {
                    device.Transform.World = Matrix.Scaling(size, size, size);
                    // The Y label is placed to the left of the box, right-aligned at 0.05 from it,
                    // and centered vertically on its tick by half its height.
                    device.Transform.World *= Matrix.Translation(nmin.X - (descriptionSizeY[i].X * size) - 0.05f, nDivisionY[i] - ((descriptionSizeY[i].Y / 2) * size), nmin.Z);
                }

                device.Transform.World *= baseMatrix;
                descriptionY[i].DrawSubset(0);
            }

            //On affiche les descriptions des axes Z
            for (int i = 0; i < descriptionZ.Length; i++) {
                // Z labels ignore the mode, so they are drawn in 2D mode too.
                device.Transform.World = Matrix.Scaling(size, size / superiority, size) * Matrix.RotationX((float)Math.PI / 2);
                device.Transform.World *= Matrix.Translation(nmin.X - (descriptionSizeZ[i].X * size) - 0.02f, nmin.Y - 0.02f, nDivisionZ[i]);
                device.Transform.World *= baseMatrix;
                descriptionZ[i].DrawSubset(0);
            }

            device.Transform.World = baseMatrix;
            // The device is reset to a default material so that later drawing does not inherit the
            // grid color.
            device.Material = new Material();
        }

        /// <summary>
        /// Methode permettant de remettre a jour la grille.
        /// </summary>
        /// <param name="device">Device d'affichage.</param>
        /// <param name="superiority">Superiorité en Z.</param>
        /// <param name="fontColor">Couleur des axes de la caméra.</param>
        public void UpdateGrid(Device device, float superiority, System.Drawing.Color fontColor) {
            //Suppression des descriptions
            ClearMeshGrid();

            //On recalcul les positions
            PrepareGrid(device, superiority, fontColor);
        }

        //--------------------------------------------------
        // Methodes Privees
        //--------------------------------------------------

        /// <summary>
        /// Libère la memoire des mesh utilisées pour afficher les descriptions.
        /// </summary>
        private void ClearMeshGrid() {
            // Every slot must hold a mesh. This holds after PrepareGrid, where each index is
            // filled.
            for (int i = 0; i < descriptionX.Length; i++) {
                descriptionX[i].Dispose();
            }
            for (int i = 0; i < descriptionY.Length; i++) {
                descriptionY[i].Dispose();
            }
            for (int i = 0; i < descriptionZ.Length; i++) {
                descriptionZ[i].Dispose();
            }
        }

        /// <summary>
        /// Subdivise une plage de coordonnée avec des valeurs qui varient de 10 en 10, de 2 en 2 ou de 5 en 5.
        /// </summary>
        /// <param name="min">Extremit min.</param>
        /// <param name="max">Extremite max.</param>
        /// <param name="tabDiv">Tableau dans lequel on souhaite stocker les valeurs.</param>
        private void divideRange(float min, float max, List<int> tabDiv) {
            int val = 0;
            float deltai = 0;
            float delta = max - min;

            //On détermine un seuil en fonction de la valeur min et max
            if (0.6 < delta && delta <= 6) deltai = 0.1f;
            if (6 < delta && delta <= 60) deltai = 1;
            if (60 < delta && delta <= 600) deltai = 10;
            if (600 < delta && delta <= 6000) deltai = 100;
            if (6000 < delta && delta <= 60000) deltai = 1000;
            if (60000 < delta && delta <= 600000) deltai = 10000;
            if (600000 < delta && delta <= 6000000) deltai = 100000;
            if (6000000 < delta && delta <= 60000000) deltai = 1000000;

            //On se ramène à une valeur de comparaison
            delta = delta / deltai;

            //On calcul le reste de la division par 10, 5 ou 2
            int res_10 = (int)(delta / 10);
            int res_5 = (int)(delta / 5);
            int res_2 = (int)(delta / 2);

            //On retient la valeur avec le moins d'elements
            if (3 <= res_10 && res_10 <= 7) val = 10;
            if (3 <= res_5 && res_5 <= 7) val = 5;
            if (3 <= res_2 && res_2 <= 7) val = 2;

            // Ticks are whole numbers, so a step that is zero (no threshold or no divisor
            // matched) or below 1 becomes 1.
            if (val * deltai < 1) {
                val = 1;
                deltai = 1;
            }

            Single n;
            //On subdivise le tableau entre min et max
            if (min <= 0)
                n = ((int)(min / (deltai * val))) * (deltai * val);
            else
                n = ((int)(min / (deltai * val)) + 1) * (deltai * val);
            // The first tick is always added. The others are added only while they stay strictly
            // below max.
            tabDiv.Add((int)n);
            while (n < max) {
                n = n + (val * deltai);
                if (n < max)
                    tabDiv.Add((int)n);
            }
        }

        /// <summary>
        /// Methode permettant de calculer la taille du texte passe en parametre.
        /// </summary>
        /// <param name="glyphMetrics">Texte a mesurer.</param>
        /// <returns>Vecteur 2D contenant les tailles de la largeur et hauteur du texte.</returns>
        private Vector2 computeMeshSize(GlyphMetricsFloat[] glyphMetrics) {
            float width = 0;
            // height starts at MaxValue so that the first glyph always replaces it. Height is then
            // taken from BlackBoxY when CellIncY is smaller. For an empty glyph array it stays at
            // MaxValue.
            float height = float.MaxValue;
            for (int i = 0; i < glyphMetrics.Length; i++) {
                // The width of the string is the sum of the glyph advances.
                width += glyphMetrics[i].CellIncX;
                if (glyphMetrics[i].CellIncY < height)
                    height = glyphMetrics[i].BlackBoxY;
            }
            return new Vector2(width, height);
        }
    }
}
