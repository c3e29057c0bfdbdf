/*
 * Represents a cross section through a 3D geological scene as a polyline, with one SubCrossSection
 * per segment. The polyline is kept both in terrain coordinates and in normalized grid
 * coordinates. CreateCrossSection walks consecutive point pairs, hands each new segment to a modal
 * progress form and keeps only the segments the form reports back as filled. RenderCrossSection
 * lays the kept segments side by side along X as textured quads, then adds end markers, Z-axis
 * dots and labels, the vertical exaggeration text and a scale bar. SaveCrossSection and
 * LoadCrossSection use the same binary order; on load, terrain coordinates are recomputed from the
 * normalized points and the scene bounds instead of being read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using Font = System.Drawing.Font;

namespace Geo3D
{
    public class CrossSection
    {
        /// <summary>
        /// Set to true by the full constructor; nothing in this class reads it.
        /// </summary>
        public bool visible;
        public int number;
        public string name;
        /// <summary>
        /// Both coordinate lists are read by the same index in CreateCrossSection, so they must
        /// have the same length and point order.
        /// </summary>
        public List<PointF> crossSectionCoordinates; // relativas ao terreno (longitude e latitude ou x e y em utm -> metros)
        public List<PointF> crossSectionNormalizedCoordinates; // relativas as cordenadas da grelha 3D (utilizadas para desenhar e outros calculos n sei) 
        /// <summary>
        /// Holds only the segments that produced data, and the list order is the left-to-right
        /// order used by RenderCrossSection.
        /// </summary>
        public List<SubCrossSection> subCrossSections;

        /// <summary>
        /// Leaves every list null until LoadCrossSection assigns them; ClearCrossSection,
        /// RenderCrossSection or SaveCrossSection would throw on the null lists before then.
        /// </summary>
        public CrossSection(){
        }

        //List<PointF> coordenadas de acordo com o mapa (latitude longitude ou x y em utm)
        // List<PointF> coordenadas de acordo com a grelha 3d
        public CrossSection(int number, List<PointF> crossSectionCoordinates, List<PointF> crossSectionNormalizedCoordinates, ResourceManager rm)
        {
            this.number = number;
            this.visible = true;
            // Localized prefix, a space and the number, so number 3 gives "<prefix> 3".
            this.name = rm.GetString("other_Cross_section") + " " + number;
            // Copies the caller's lists, so ClearCrossSection empties only these copies and later
            // edits by the caller don't reach this object.
            this.crossSectionCoordinates = new List<PointF>(crossSectionCoordinates); 
            this.crossSectionNormalizedCoordinates = new List<PointF>(crossSectionNormalizedCoordinates);
            this.subCrossSections = new List<SubCrossSection>();
        }

        // Cria a cross section encadeando varias sub cross sections
        public int CreateCrossSection(Device device, Scene3D scene3D, List<PointF> crossSectionNormalizedCoordinates, ResourceManager rm)
        {
            // Becomes 1 once any segment is kept; it stays 0 if no segment is kept or if there are
            // fewer than two points, because the loop then doesn't run.
            int flag = 0;

            // The bound comes from the parameter list, but terrain points come from the field by
            // the same index, so the field needs at least as many points; N points give N-1
            // segments.
            for (int j = 0; j < crossSectionNormalizedCoordinates.Count - 1; j++)
            {
                float xStart = crossSectionCoordinates[j].X;
                float yStart = crossSectionCoordinates[j].Y;
                float xEnd = crossSectionCoordinates[j + 1].X;
                float yEnd = crossSectionCoordinates[j + 1].Y;
                float xNormalizedStart = crossSectionNormalizedCoordinates[j].X;
                float yNormalizedStart = crossSectionNormalizedCoordinates[j].Y;
                float xNormalizedEnd = crossSectionNormalizedCoordinates[j + 1].X;
                float yNormalizedEnd = crossSectionNormalizedCoordinates[j + 1].Y;

                // A new modal form is made for each segment; with 4 points there are 3 segments,
                // and the second one shows progress 2 of 3.
                CrossSectionProgressForm crossSectionProgress = new CrossSectionProgressForm();
                crossSectionProgress.SetLanguage(rm);
                crossSectionProgress.progressBar2.Maximum = crossSectionNormalizedCoordinates.Count - 1;
                crossSectionProgress.progressBar2.Step = 1;
                crossSectionProgress.progressBar2.Value = j + 1;
                //Cria cada subcrosssection correspondente a um segmento da cross section criada
               // criar subcrossection e preencher texturas
                SubCrossSection sub_cross_section = new SubCrossSection(xNormalizedStart, yNormalizedStart,
                    xNormalizedEnd, yNormalizedEnd, xStart, yStart, xEnd, yEnd);
                crossSectionProgress.SetData(device, scene3D, sub_cross_section);
                // ShowDialog blocks until the form closes, so GetData is read only after the form
                // has finished with the segment.
                crossSectionProgress.ShowDialog();
                // A segment without data is dropped, so subCrossSections can be shorter than the
                // segment count, and rendering closes the gap.
                if (crossSectionProgress.GetData() == 1) // caso tenha existido coordenadas, adicionar
                {
                    subCrossSections.Add(sub_cross_section);
                    flag = 1;
                }
                crossSectionProgress.Dispose();
            }

            return flag;

        }

        //Limpa os ints e texturas associados a cada segmento da cross section
        public void ClearCrossSection(){
            // Each segment releases its own textures and data before the list itself is emptied.
            for (int i = 0; i < subCrossSections.Count; i++)
            {
                subCrossSections[i].ClearSubCrossSection();
            }
            subCrossSections.Clear();
            this.crossSectionCoordinates.Clear();
            this.crossSectionNormalizedCoordinates.Clear();
        }

        /// <summary>
        /// Draws the title and exaggeration text with a Direct3D font, then the segment quads,
        /// markers and scale in normalized scene units.
        /// </summary>
        public void RenderCrossSection(Device device, Scene3D scene3D, float zmax, float zmin, float length, int width, int height, float leftMargin, float rightMargin, float bottom, float top, ResourceManager rm)
        {
            // desenha o nome da cross section
                Font gdiFont = new Font("Courier New", 8.0F, System.Drawing.FontStyle.Bold);
                Microsoft.DirectX.Direct3D.Font f = new Microsoft.DirectX.Direct3D.Font(device, gdiFont);
                string textt = rm.GetString("crossSection_Geological_cross_section") + ": " + this.name;
                int xt = (int)Math.Round(GeoUTIL.NormalizeValue(0f, 0f, width, leftMargin, rightMargin));

                // compz is the gap between the top bound and the grid's normalized top; the title
                // goes at top minus 11% of that gap, and the exaggeration text halfway between the
                // grid top and top.
                float compz = top - scene3D.grid.nmax.Z;
                int posyy = (int)Math.Round(GeoUTIL.NormalizeValue((scene3D.grid.nmax.Z + compz) - compz * 0.11f, 0f, height - 47, top, bottom));
                f.DrawText(null, textt, xt, posyy, System.Drawing.Color.White);

            // determina a exageracao da cross section
                // calcula a percentagem de ocupação da cross section no ecra, e criar uma margem com o normalizevalue
                float pre_max_percentage_ecran_x  = GeoUTIL.NormalizeValue(0f , width , 0f,rightMargin , leftMargin);
                float pre_min_percentage_ecran_x = GeoUTIL.NormalizeValue(length, width, 0f, rightMargin, leftMargin);
                float pre_percentage_size = pre_min_percentage_ecran_x - pre_max_percentage_ecran_x;

                float pre_min_percent_y = GeoUTIL.NormalizeValue(zmin, height, 0f, top, bottom);
                float pre_max_percent_y = GeoUTIL.NormalizeValue(zmax, height, 0f, top, bottom);
                float pre_size_y = pre_max_percent_y - pre_min_percent_y;

                float exaggeration = (pre_size_y / ( zmax - zmin)) * (length / pre_percentage_size);

                // Formatted to two decimals, for example "x2.50".
                string textt2 = rm.GetString("crossSection_Exaggeration") + " x" + exaggeration.ToString("0.00");
                int posyy2 = (int)Math.Round(GeoUTIL.NormalizeValue(scene3D.grid.nmax.Z + compz * 0.5f, 0f, height - 47, top, bottom));
                f.DrawText(null, textt2, xt, posyy2, System.Drawing.Color.White);
            
            // DESENHA A CROSS SECTION
           //fazendo todas as subcross sections
                device.VertexFormat = CustomVertex.PositionTextured.Format;
                device.Transform.World = Matrix.Translation(0, 0, -3);

                device.SamplerState[0].MaxAnisotropy = 16;
                device.SamplerState[0].MipMapLevelOfDetailBias = 100;
                device.SamplerState[0].MinFilter = TextureFilter.Anisotropic;
                device.SamplerState[0].MagFilter = TextureFilter.Anisotropic;
                device.SamplerState[0].MipFilter = TextureFilter.Anisotropic;
                device.SamplerState[0].AddressU = TextureAddress.Clamp;
                device.SamplerState[0].AddressV = TextureAddress.Clamp;

                // distancia_percorrida sums normalized segment lengths and gives each quad's X
                // position; dist_total sums real terrain lengths, so a segment from (0,0) to
                // (300,400) adds 500.
                float distancia_percorrida = 0f;
                float dist_total = 0f;

                for (int j = 0; j < subCrossSections.Count; j++)
                {
                    float zNormalizedMin = subCrossSections[j].zNormalizedMin;
                    float zNormalizedMax = subCrossSections[j].zNormalizedMax;

                    // Each quad spans from the running X to X plus its length and between that
                    // segment's own normalized Z limits, so adjacent segments touch with no gap.
                    CustomVertex.PositionTextured[] vertices = GeoUTIL.MakeTexturedPolygon2D(distancia_percorrida, zNormalizedMin, 1, distancia_percorrida + subCrossSections[j].lengthSubCrossSection, zNormalizedMax, 1);

                    device.SetTexture(0, subCrossSections[j].subCrossSectionTexture2D);
                    device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, vertices);
                    // Unbinds the texture so the untextured lines and points drawn afterwards are
                    // not sampled from it.
                    device.SetTexture(0, null);

                    // Marks the start of each segment; the call after the loop marks the final
                    // end, so N segments get N+1 markers.
                    DrawVerticalLines(device, distancia_percorrida, zmax, zmin, Math.Abs(rightMargin - leftMargin), width);

                    distancia_percorrida += subCrossSections[j].lengthSubCrossSection;
                    float semicatetoX = subCrossSections[j].xStart - subCrossSections[j].xEnd;
                    float semicatetoY = subCrossSections[j].yStart - subCrossSections[j].yEnd;
                    dist_total += (float)Math.Sqrt(semicatetoX * semicatetoX + semicatetoY * semicatetoY);
                }
                DrawVerticalLines(device, distancia_percorrida, zmax, zmin, Math.Abs(rightMargin - leftMargin), width);

            // DESENHA OS QUADRADOS DE COORDENADAS E ANOTA O VALOR
                //distancia percorrida da linha do mapa de cima
                float n_pixeis_correspondentes = distancia_percorrida / (width / 10);
                // For each grid Z division, draws a dotted row across the section and writes that
                // division's value at the left edge; nDivisionZ and divisionZ are read by the same
                // index.
                for (int j = 0; j < scene3D.grid.nDivisionZ.Count; j++)
                {
                    float z_divisao = scene3D.grid.nDivisionZ[j];
                    for (float x = 0; x < distancia_percorrida; x += n_pixeis_correspondentes)
                    {
                        CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[1];
                        vertices[0].X = x;
                        vertices[0].Y = z_divisao;
                        vertices[0].Z = 1.5f;
                        vertices[0].Color = System.Drawing.Color.White.ToArgb();

                        device.DrawUserPrimitives(PrimitiveType.PointList, 1, vertices);
                    }

                    int val = scene3D.grid.divisionZ[j];

                    int y = (int)Math.Round(GeoUTIL.NormalizeValue( z_divisao, height - 47, 0f, bottom, top));

                    /// ANOTACAO DAS COORDENADAS (EIXO Z) FEITA COM FONTES FILHAS DO DEVICE (CONSTRUIDAS COM A FONTE COURIER NEW COM TAMANHO 8)
                    f.DrawText(null, val.ToString(), 0, y, System.Drawing.Color.White);
                }

            // DESENHA O QUADRADO DE COORDENADAS E ANOTA O VALOR
                if (dist_total > 1)
                {
                    // divisionsize grows by powers of ten until at most 10 bars fit. For
                    // dist_total 3500 it goes 1, 10, 100, 1000 and stops at 3.5, giving a 1000 m
                    // bar.
                    float near = dist_total;
                    float divisionsize = 1;
                    float division = near / divisionsize;
                    while (division > 10)
                    {
                        divisionsize *= 10;
                        division = near / divisionsize;
                    }
                    // Converts the bar length between the terrain range 0 to dist_total and the
                    // rendered range 0 to distancia_percorrida, so the bar's drawn width matches
                    // the scale of the segments.
                    float norm_divisionsize = GeoUTIL.NormalizeValue(divisionsize, distancia_percorrida, 0, dist_total, 0);

                    // The bar starts at X 0, below the grid bottom by 40% of compz, and its label
                    // is drawn at the same height.
                    DrawHorizontalLines(device, 0, norm_divisionsize, scene3D.grid.nmin.Z - (compz * 0.4f), Math.Abs(top - bottom), height - 47);
                    int y = (int)Math.Round(GeoUTIL.NormalizeValue(scene3D.grid.nmin.Z - (compz * 0.4f), 0f, height - 47, top, bottom));
                    // For example "1000.0m".
                    f.DrawText(null, (divisionsize).ToString("0.0") + "m", xt, y, System.Drawing.Color.White);
                }

                // Both fonts are made anew on every call, so they are freed here
                f.Dispose();
                gdiFont.Dispose();
        }

        /// <summary>
        /// Reads fields in the same order SaveCrossSection writes them; each segment then reads its
        /// own block from the same reader.
        /// </summary>
        public void LoadCrossSection(Device device, Scene3D scene3D, System.IO.BinaryReader bf)
        {
            this.number = bf.ReadInt32();
            int lengthName = bf.ReadInt32();
            for (int i = 0; i < lengthName; i++)
            {
                // Characters are appended to whatever name already holds, so the object should
                // start with no name, as the parameterless constructor leaves it.
                this.name += bf.ReadChar();
            }

            this.crossSectionNormalizedCoordinates = new List<PointF>();
            int lengthCoord = bf.ReadInt32();
            for (int i = 0; i < lengthCoord; i++)
            {
                this.crossSectionNormalizedCoordinates.Add(new PointF(bf.ReadSingle(), bf.ReadSingle()));
            }

            this.crossSectionCoordinates = new List<PointF>();
            // Terrain coordinates are not stored in the file; they come from the normalized points
            // and the scene's max/min and nmax/nmin bounds.
            for (int i = 0; i < this.crossSectionNormalizedCoordinates.Count; i++)
            {
                float x = GeoUTIL.NormalizeValue(this.crossSectionNormalizedCoordinates[i].X, (scene3D.max.X), (scene3D.min.X), scene3D.nmax.X, scene3D.nmin.X);
                float y = GeoUTIL.NormalizeValue(this.crossSectionNormalizedCoordinates[i].Y, (scene3D.max.Y), (scene3D.min.Y), scene3D.nmax.Y, scene3D.nmin.Y);
                crossSectionCoordinates.Add(new PointF(x,y));
            }

            this.subCrossSections = new List<SubCrossSection>();
            int lengthSubCross = bf.ReadInt32();
            for (int i = 0; i < lengthSubCross; i++)
            {
                SubCrossSection subCross = new SubCrossSection();
                subCross.LoadSubCrossSection(device, scene3D, bf);
                this.subCrossSections.Add(subCross);
            }
        }

        /// <summary>
        /// Writes number, name length, the name one char at a time, the normalized points, then
        /// each segment; the reader must use the same text encoding for ReadChar to match
        /// Write(char).
        /// </summary>
        public void SaveCrossSection(System.IO.BinaryWriter bf)
        {
            bf.Write(this.number);
            int lengthName = this.name.Length;
            bf.Write(lengthName);

            for (int i = 0; i < lengthName; i++)
            {
                bf.Write(this.name[i]);
            }

            bf.Write(crossSectionNormalizedCoordinates.Count);
            for(int i = 0; i < crossSectionNormalizedCoordinates.Count ; i++)
            {
                bf.Write(this.crossSectionNormalizedCoordinates[i].X);
                bf.Write(this.crossSectionNormalizedCoordinates[i].Y);
            }

            bf.Write(this.subCrossSections.Count);
            for (int i = 0; i < subCrossSections.Count; i++)
            {
                this.subCrossSections[i].SaveSubCrossSection(bf);
            }
        }

        /// <summary>
        /// Draws a vertical line at X = distance from 1.1*zmin to 1.1*zmax, with short horizontal
        /// caps at both ends.
        /// </summary>
        private void DrawVerticalLines(Device device, float distance, float zmax, float zmin, float size, float sizePx)
        {
            // Five pixels converted to scene units; with size 2 and sizePx 800 this is 0.0125, the
            // half-width of each cap.
            float div = (5 * size / sizePx);

            // linha do meio
            CustomVertex.PositionColored[] vertices = GeoUTIL.MakeLine(distance, distance, zmin + zmin * 0.1f, zmax + zmax * 0.1f, 1.5f, Color.White.ToArgb());
            device.DrawUserPrimitives(PrimitiveType.LineList, 2, vertices);

            //linha baixo
            vertices = GeoUTIL.MakeLine(distance - div, distance + div, zmin + zmin * 0.1f, zmin + zmin * 0.1f, 1.5f, Color.White.ToArgb());
            device.DrawUserPrimitives(PrimitiveType.LineList, 2, vertices);

            //linha cima
            vertices = GeoUTIL.MakeLine(distance - div, distance + div, zmax + zmax * 0.1f, zmax + zmax * 0.1f, 1.5f, Color.White.ToArgb());
            device.DrawUserPrimitives(PrimitiveType.LineList, 2, vertices);

        }

        /// <summary>
        /// Draws a horizontal line from x1 to x2 at height z, with vertical end caps extending div
        /// up and down.
        /// </summary>
        private void DrawHorizontalLines(Device device, float x1, float x2, float z, float size, float sizePx)
        {
            // Five pixels in vertical scene units, because RenderCrossSection passes the
            // top-to-bottom span and the pixel height here.
            float div = (5 * size / sizePx);
            // linha do meio
            CustomVertex.PositionColored[] vertices = GeoUTIL.MakeLine(x1, x2, z, z, 1.5f, Color.White.ToArgb());
            device.DrawUserPrimitives(PrimitiveType.LineList, 2, vertices);

            //linha esquerda
            vertices = GeoUTIL.MakeLine(x1, x1, z - div, z + div, 1.5f, Color.White.ToArgb());
            device.DrawUserPrimitives(PrimitiveType.LineList, 2, vertices);

            //linha direita
            vertices = GeoUTIL.MakeLine(x2, x2, z - div, z + div, 1.5f, Color.White.ToArgb());
            device.DrawUserPrimitives(PrimitiveType.LineList, 2, vertices);
        } 

    }
}
