/*
 * Lets a user mark points on a greyscale view of a bitmap and saves them to a text file. Main
 * reads an experiment number from the console, which picks both the output file and the image,
 * then runs the form modally and writes the markers only after the window closes. The form and
 * Main share the static marker arrays: the form's constructor creates them, clicks fill and clear
 * their slots, and Main reads them afterwards. Each marker is a square of half-size l around a
 * centre held in markerx and markery, and it is active while its markerp slot is 1.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace marker
{
    class Program
    {
        public static StreamWriter wr;
        /// <summary>
        /// Slot flags, 1 for an active marker and 0 for a free slot, with the same index as markerx
        /// and markery.
        /// </summary>
        public static int[] markerp;
        public static int[] markerx;
        public static int[] markery;
        public static int n;

        static void Main()
        {
            Console.WriteLine("Введите номер эксперимента: 1 - 10");
            n = int.Parse(Console.ReadLine());
            Console.WriteLine("Введен номер эксперимента: " + n);
            // The output name uses the number as typed, before it is folded below: input 7 writes
            // points7.txt but loads image2.bmp.
            string name = "points" + n + ".txt";
            if (n > 5) n -= 5;
            // Blocks until the window is closed, and the arrays read below are created in the
            // form's constructor, so the writing has to come after this call.
            Application.Run(new MainClass());

            FileInfo f1 = new FileInfo(name);
            wr = f1.CreateText();

            int k = 0;
            for (int i = 0; i < 100; i++)
                if (markerp[i] == 1) k++;
            // The first line is the count of active markers padded to four digits, e.g. 7 becomes
            // 0007, followed by one line per marker such as 0035 0120.
            wr.WriteLine(String.Format("{0:0000}", k));
            for (int i = 0; i < 100; i++)
                if (markerp[i] == 1)
                {
                    wr.WriteLine(String.Format("{0:0000} {1:0000}", (markerx[i]), (markery[i])));
                }
            wr.Close();
        }

        class MainClass : Form
        {
            int w = SystemInformation.PrimaryMonitorSize.Width;
            int h = SystemInformation.PrimaryMonitorSize.Height;
            int m, l;
            Graphics g;
            /// <summary>
            /// Built with n after folding, so inputs 1 to 10 map onto image1.bmp to image5.bmp.
            /// </summary>
            Bitmap bitmap = new Bitmap("image" + n + ".bmp");
            float[][] result;

            public MainClass()
            {
                int i = 0;
                Size = new Size(w - 5, h - 15);
                Text = "Нарисовать область";
                Show();
                // m is the slot capacity and l the half-size of a marker, so each outline is drawn
                // with width 2 * l + 1 = 11.
                m = 100; l = 5;
                markerp = new int[m];
                markerx = new int[m];
                markery = new int[m];
                for (i = 0; i < m; i++) markerp[i] = 0;
                Paint += new PaintEventHandler(Form1_Paint);
                MouseClick += new MouseEventHandler(Form1_MouseClick);
            }

            /// <summary>
            /// Rebuilds the brightness table on every repaint, then redraws the markers; clicking
            /// to remove a marker reads the table, so it must be filled before any removal.
            /// </summary>
            private void Form1_Paint(object sender, PaintEventArgs gr)
            {
                // One brightness value per pixel, indexed [row][column], that is [y][x].
                result = new float[bitmap.Height][];
                g = gr.Graphics;
                for (int i = 0; i < bitmap.Height; i++)
                {
                    result[i] = new float[bitmap.Width];
                    for (int j = 0; j < bitmap.Width; j++)
                    {
                        Color c = bitmap.GetPixel(j, i);
                        result[i][j] = c.GetBrightness();
                        // GetBrightness lies in 0..1, so a value of 0.5 becomes grey level 127.
                        int Tint = (int)(result[i][j] * 255);
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(Tint, Tint, Tint)))
                            g.FillRectangle(b, j, i, 1, 1);
                    }
                }
                for (int i = 0; i < m; i++)
                    if (markerp[i] == 1)
                        g.DrawRectangle(Pens.Red, markerx[i] - l, markery[i] - l, 2 * l + 1, 2 * l + 1);
            }

            private void Form1_MouseClick(object sender, MouseEventArgs e)
            {
                Graphics g = CreateGraphics();
                int x, y;
                if (e.Button == MouseButtons.Left)
                {
                    x = e.X - l; y = e.Y - l;
                    // Seek returns m when no active marker's square holds the click, and any other
                    // value is the slot to remove.
                    int s = Seek(e.X, e.Y);
                    if (s == m)
                    {
                        // Keeps the whole square that removal repaints on the image, because
                        // removal indexes the brightness table from x, y to x + 2 * l + 1.
                        if (x >= 0 && y >= 0 && x + 2 * l + 1 < bitmap.Width &&
                            y + 2 * l + 1 < bitmap.Height)
                        {
                            int j = Add(e.X, e.Y);
                            // Add returns m when all slots are taken, and then nothing is drawn.
                            if (j<m)
                                g.DrawRectangle(Pens.Red, x, y, 2 * l + 1, 2 * l + 1);
                            
                        }
                    }
                    else
                    {
                        // Repaints the marker's area from the brightness table, over the outline
                        // that DrawRectangle drew; e.g. centre (50, 40) repaints x 45..56 and y
                        // 35..46.
                        x = markerx[s]-l; y = markery[s] - l;
                        for(int i = y; i <= y + 2 * l + 1; i++)
                        {
                            for (int j = x; j <= x + 2 * l + 1; j++)
                            {
                                int Tint = (int)(result[i][j] * 255);
                                using (SolidBrush b = new SolidBrush(Color.FromArgb(Tint, Tint, Tint)))
                                    g.FillRectangle(b, j, i, 1, 1);
                            }
                        }
                        markerp[s] = 0;
                    }
                }
                // Drawing done on this Graphics is not kept, but Paint redraws every active marker
                // from the arrays.
                g.Dispose();
            }
            /// <summary>
            /// Stores the point in the lowest free slot, so freed slots are reused first, and
            /// returns that slot or m when full.
            /// </summary>
            int Add(int x, int y)
            {
                int i = 0;
                while ((i < m) && (markerp[i] != 0))
                    i++;
                if (i < m)
                {
                    markerp[i] = 1;
                    markerx[i] = x;
                    markery[i] = y;
                }
                return i;
            }
            /// <summary>
            /// Linear scan that returns the lowest active slot whose square, centre ± l inclusive,
            /// contains the point, or m if none; a marker at (50, 40) matches x 45..55 and y
            /// 35..45.
            /// </summary>
            int Seek(int x, int y)
            {
                int i = 0;
                while ((i < m) && !(((markerp[i] != 0) && (x <= markerx[i] + l) &&
                    (x >= markerx[i] - l) && (y <= markery[i] + l)) && (y >= markery[i] - l)))
                    i++;
                return i;
            }
            /// <summary>
            /// Clears the slot that Seek finds for the point and returns its index, or m when none
            /// matches, without repainting.
            /// </summary>
            int Delete(int x, int y)
            {
                int i = Seek(x, y);
                if (i < m)
                    markerp[i] = 0;
                return i;
            }

        }

    }
}
