namespace Geo3D {
    /// <summary>
    /// Classe permmetant de créer une face de triangle.
    /// </summary>
    public class Face {
        /// <summary>
        /// a, b and c are vertex indices into an external vertex list. Their order sets the
        /// triangle's winding.
        /// </summary>
        public int a;
        public int b;
        public int c;

        /// <summary>
        /// Constructeur
        /// </summary>
        public Face() {
            // All three indices default to 0, which gives a degenerate triangle until they are
            // set.
            this.a = 0;
            this.b = 0;
            this.c = 0;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="a">Indice du premier sommet de la face.</param>
        /// <param name="b">Indice du second sommet de la face.</param>
        /// <param name="c">Indice du troisieme sommet de la face.</param>
        public Face(int a, int b, int c) {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }
}
