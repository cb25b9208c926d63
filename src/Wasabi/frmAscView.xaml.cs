/*
 * Shows a schematic text file as a zoomable WPF drawing and redraws it when the file changes on
 * disk. ReadAsc turns WIRE, SYMBOL with its SYMATTR, SHEET and FLAG lines into three lists and a
 * sheet size. DrawLine turns those into lines, shapes and text on MainCanvas, with schematic point
 * (0,0) at the canvas centre. The constructor parses the file, and Window_Loaded draws, picks a
 * starting zoom and only then starts the watcher. A change event arms a 100 ms dispatcher timer
 * whose ticks run the clear-parse-draw cycle in UpdateAsc, giving up after five failed attempts.
 * The slider only resizes the canvas, and the capture button copies the canvas to the clipboard as
 * a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;

namespace Wasabi
{
    /// <summary>
    /// frmAscView.xaml の相互作用ロジック
    /// </summary>
    /// 
    public partial class frmAscView : Window
    {

        /// <summary>
        /// Watches only the single file at AscPath, and only for last-write changes; created in
        /// InitWatcher and disposed in OnClosed.
        /// </summary>
        FileSystemWatcher WatchAsc;
        /// <summary>
        /// Ticks every 100 ms on the UI dispatcher while a reload is pending; each tick makes one
        /// reload attempt, and the first attempt that returns normally stops it.
        /// </summary>
        private DispatcherTimer WaitingFileReleaseTimer;
        /// <summary>
        /// Failed reload attempts left for the current change: each change event sets it back to 5,
        /// each failed tick takes one away, and at 0 the next tick stops the timer without trying
        /// again.
        /// </summary>
        private int Retry_Open = 5;

        /// <summary>
        /// Delegate type used to hand UpdateAsc to Dispatcher.Invoke.
        /// </summary>
        private delegate void DUpdAsc();
        /// <summary>
        /// Stays empty until the constructor's first ReadAsc has returned; InitWatcher and
        /// UpdateAsc read it later.
        /// </summary>
        string AscPath = "";
        /// <summary>
        /// Parsed records in file order; DrawLine reads these lists to build the canvas, and only
        /// InitDrawing empties them.
        /// </summary>
        List<_Wire> Wire = new List<_Wire>();
        List<_SYMBOL> Element = new List<_SYMBOL>();
        List<_FLAG> Flag = new List<_FLAG>();
        /// <summary>
        /// Sheet size in canvas units: the SHEET width and height plus 100 each, or 880 by 680 if
        /// the file has no SHEET line. DrawLine adds half of each value to every coordinate, and
        /// the slider scales the canvas starting from this size.
        /// </summary>
        Point ActualSize = new Point(880, 680);
        /// <summary>
        /// Parses the file before the window is shown but draws nothing; drawing and watching wait
        /// for Window_Loaded. A missing file or a malformed number throws here, so the window is
        /// never created.
        /// </summary>
        public frmAscView(string path)
        {
            InitializeComponent();
            ReadAsc(path);
            AscPath = path;
            
        }

        /// <summary>
        /// A slider value of 0.5 means 1:1, so the canvas is the sheet size times the value times
        /// two. For example, a 980 by 780 sheet at value 0.8 gives a 1568 by 1248 canvas. The event
        /// args are never read, which is why UpdateAsc can call this with null.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.MainCanvas.Width = this.ActualSize.X * this.slider.Value/0.5;
            this.MainCanvas.Height = this.ActualSize.Y * this.slider.Value/0.5;
        }

        /// <summary>
        /// Called once from Window_Loaded, after the first draw. The timer is created stopped, and
        /// only WatchAsc_Changed starts it. One save may raise several LastWrite events, and each
        /// of them resets the retry budget.
        /// </summary>
        private void InitWatcher()
        {
            this.WatchAsc = new FileSystemWatcher(System.IO.Path.GetDirectoryName(AscPath), System.IO.Path.GetFileName(AscPath));
            this.WatchAsc.NotifyFilter = NotifyFilters.LastWrite;
            this.WatchAsc.Changed += new FileSystemEventHandler(WatchAsc_Changed);
            this.WatchAsc.EnableRaisingEvents = true;
            this.WaitingFileReleaseTimer = new DispatcherTimer();
            this.WaitingFileReleaseTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.WaitingFileReleaseTimer.Tick += new EventHandler(WaitingFileReleaseTimer_Tick);
            this.WaitingFileReleaseTimer.Stop();

        }
        /// <summary>
        /// Does not read the file itself; it only arms the timer, so the read happens on a later
        /// tick, at least 100 ms after the write.
        /// </summary>
        private void WatchAsc_Changed(object sender, FileSystemEventArgs e)
        {
            this.Retry_Open = 5;
            this.WaitingFileReleaseTimer.Start();
        }
        private void WaitingFileReleaseTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // With no attempts left, the timer stops and nothing further is drawn for this
                // change.
                if (this.Retry_Open == 0)
                {
                    this.WaitingFileReleaseTimer.Stop();
                    return;
                }

                // The reload runs on the window's dispatcher before the timer is stopped, so a
                // read that fails reaches the catch below and the next tick tries again.
                DUpdAsc UpAsc = new DUpdAsc(UpdateAsc);
                this.Dispatcher.Invoke(UpAsc);

                // Reached only when UpdateAsc returned without throwing.
                this.WaitingFileReleaseTimer.Stop();
            }
            catch
            {
                // A read or parse failure costs one attempt while the timer keeps running, so the
                // next try comes 100 ms later. Five failures in a row bring the count to 0, and
                // the tick after that stops the timer.
                this.Retry_Open -= 1;
            }
        }

        private void UpdateAsc()
        {
            // The three lists must be cleared first, because ReadAsc only appends to them.
            // ActualSize is not reset here, so if the file no longer has a SHEET line, the
            // previous sheet size stays in use. DrawLine resets the canvas to the unscaled sheet
            // size, so the slider's zoom is applied again after it.
            InitDrawing();
            ReadAsc(AscPath);
            DrawLine();
            slider_ValueChanged(this.slider, null);
        }
        /// <summary>
        /// Empties only the parsed lists; the canvas children are removed separately at the start
        /// of DrawLine.
        /// </summary>
        private void InitDrawing()
        {
            Wire.Clear();
            Element.Clear();
            Flag.Clear();
        }

        #region ReadAsc
        /// <summary>
        /// Reads the whole file and checks each line's leading keyword with an ordinal prefix test.
        /// A matched line is split on spaces with empty fields dropped, so repeated spaces are
        /// harmless. Lines with any other keyword are ignored. Numbers go through int.Parse, so a
        /// missing field or a non-integer throws and ends the parse, and the records read so far
        /// stay in the lists.
        /// </summary>
        private void ReadAsc(string path)
        {
            //ファイルパスを指定します。
            string[] ascfile = System.IO.File.ReadAllLines(path);
            for (int i = 0; i < ascfile.Count(); i++)
            {
                if(ascfile[i].StartsWith("WIRE", StringComparison.Ordinal))
                {
                    //--回路図線に関する記述--⇒WIRE X1 Y1 X2 Y2
                    //X1	左端のX座標
                    //Y1	左端のY座標
                    //X2	右端のX座標
                    //Y2	右端のY座標
                    string[] split = ascfile[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    List<Point> lin = new List<Point>();
                    // Example: WIRE -48 16 64 16 gives the points (-48,16) and (64,16) in
                    // schematic units, which DrawLine later shifts by half the sheet size.
                    lin.Add(new Point(int.Parse(split[1]), int.Parse(split[2])));
                    lin.Add(new Point(int.Parse(split[3]), int.Parse(split[4])));

                    Wire.Add(new _Wire(lin));


                }
                else if(ascfile[i].StartsWith("SYMBOL", StringComparison.Ordinal))
                {
                    //--記号に関する記述--⇒SYMBOL 記号名 X 座標 Y 座標 配置
                    _SYMBOL element = new _SYMBOL();

                    string[] split = ascfile[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // The fields are keyword, type, X, Y and orientation; only the type is kept as
                    // text.
                    element.coordinate.X = int.Parse(split[2]);
                    element.coordinate.Y = int.Parse(split[3]);
                    element.type = split[1];
                    // The first character of the orientation field is dropped and the rest is
                    // parsed, so R90 gives 90 and R0 gives 0.
                    element.rotate = int.Parse(split[4].Substring(1));

                    // Scans forward for the first SYMATTR line and takes its third field as the
                    // name, so SYMATTR InstName R1 gives R1. The scan starts at the SYMBOL line
                    // itself, which never matches. Moving i to the matched line means any lines
                    // between the SYMBOL line and it are not parsed as records. Further SYMATTR
                    // lines match no branch and are skipped. If none follows, the name keeps its
                    // default and i is unchanged.
                    for (int j = i; j < ascfile.Count(); j++)
                    {
                        //--記号の属性に関する記述--⇒SYMATTR 属性名 値
                        if (ascfile[j].StartsWith("SYMATTR", StringComparison.Ordinal))
                        {
                            string[] id = ascfile[j].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            element.name = id[2];
                            i = j;
                            break;
                        }
                    }
                    
                    Element.Add(element);
                }
                else if (ascfile[i].StartsWith("SHEET", StringComparison.Ordinal))
                {
                    
                    //--シートの大きさに関する指定--⇒SHEET シートのスケール X 寸法 Y 寸法
                    string[] split = ascfile[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // Field 1 is not read, and 100 is added to each size, so SHEET 1 880 680 gives
                    // 980 by 780. A later SHEET line replaces an earlier one.
                    ActualSize = new Point(int.Parse(split[2]) + 100, int.Parse(split[3]) + 100);

                }
                else if (ascfile[i].StartsWith("FLAG", StringComparison.Ordinal))
                {
                    //--ラベルに関する記述--⇒FLAG X Y 名前
                    _FLAG flag = new _FLAG();

                    string[] split = ascfile[i].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // The fields are FLAG, X, Y and a single name field with no spaces; DrawLine
                    // draws only flags named 0.
                    flag.coordinate.X = int.Parse(split[1]);
                    flag.coordinate.Y = int.Parse(split[2]);
                    flag.name = split[3];

                    Flag.Add(flag);
                }

            }

        }
        #endregion

        #region DrawLine
        /// <summary>
        /// Rebuilds the canvas from scratch out of the three lists and ActualSize, and resets the
        /// canvas to the unscaled sheet size. Each item is placed through the left and top of its
        /// Margin with half the sheet size added, so a schematic coordinate c lands at c plus
        /// size/2. The offsets in each rotation case are fixed numbers set separately for every
        /// symbol type.
        /// </summary>
        private void DrawLine()
        {
            MainCanvas.Children.Clear();
            MainCanvas.Width = ActualSize.X ;
            MainCanvas.Height = ActualSize.Y ;

            Brush Wire_Color = new SolidColorBrush(Color.FromArgb(255, 0, 175, 192));
            for (int i = 0; i < Wire.Count; i++)
            {
                Line ln = new Line();
                ln.Stroke = Wire_Color;
                ln.StrokeThickness = 5;
                // Example: on a 980 by 780 sheet, the wire point (-48,16) is drawn at (442,406).
                ln.X1 = Wire[i].Line[0].X + ActualSize.X / 2;
                ln.Y1 = Wire[i].Line[0].Y + ActualSize.Y / 2;
                ln.X2 = Wire[i].Line[1].X + ActualSize.X / 2;
                ln.Y2 = Wire[i].Line[1].Y + ActualSize.Y / 2;
                MainCanvas.Children.Add(ln);
            }

            Brush Element_Letters_Color = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            Brush Element_Pin_Color = new SolidColorBrush(Color.FromArgb(255, 233, 4, 40));
            Brush Element_Color = new SolidColorBrush(Color.FromArgb(255, 85, 176, 50));
            
            for (int i = 0; i < Element.Count; i++)
            {
                // Every symbol gets a name label and a pin marker, both added at the end of the
                // loop whatever its type. For an unrecognised type only these two are drawn, and
                // the label stays blank.
                TextBlock tx = new TextBlock();
                TextBlock arrow = new TextBlock();
                tx.FontSize = 30;
                tx.Foreground = Element_Letters_Color;

                arrow.FontSize = 30;
                arrow.Text = "↓";
                arrow.FontWeight = FontWeights.ExtraBold;
                arrow.Foreground = Element_Pin_Color;
                // Default marker position, at the symbol's own point. The voltage, current and e
                // branches replace it in every rotation case, while ind, res and cap keep it.
                arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2, 0, 0);

                #region Voltage
                if (Element[i].type == "voltage")
                {
                    // An 82 by 82 circle with stroke 5. It is rotated later about its top-left
                    // corner, which is why the margins differ in each rotation case.
                    Ellipse ele = new Ellipse();
                    ele.Width = 82;
                    ele.Height = 82;
                    ele.Stroke = Element_Color;
                    ele.StrokeThickness = 5;

                    // This position is replaced in every case of the switch below.
                    arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2+5
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2-15, 0, 0);


                    

                    // Only voltage changes the marker text, to a plus above an underscore; the
                    // other types keep the down arrow.
                    arrow.Text = "+\n_";
                    arrow.FontSize = 20;

                    // Rotations 0, 90 and 270 are handled by name, and 180 or any other angle
                    // falls to default. Example at rotation 0 with a 980 by 780 sheet and the
                    // symbol at (0,0): the circle's top-left is at 490 - 41 = 449 across and 390 +
                    // 82/6 ≈ 403.7 down.
                    switch (Element[i].rotate)
                    {
                        case 0:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height / 6, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 -ele.Width/2 -41
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height /6 +20, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2  - 10
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height / 6 + 20, 0, 0);

                            break;
                        case 90:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 + 20 + 5
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height / 6 -20, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 + 20 +5 - 35
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height / 6-41-5, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 25
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 +5, 0, 0);
                            break;
                        case 270:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + ele.Width / 4
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height +13+120, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20+60
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height +10, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2  +25
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 +20, 0, 0);

                            break;
                        default:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + ele.Width / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height-82-15, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20+ele.Width / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 +10
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 -20, 0, 0);

                            break;

                    }
                    // A RenderTransform does not change layout, so the circle is first placed by
                    // its margin and then turned about its top-left corner.
                    ele.RenderTransform = new RotateTransform(Element[i].rotate);

                    tx.Text = Element[i].name;


                    MainCanvas.Children.Add(ele);
                }
                #endregion

                #region current
                // Built like the voltage source, except for some offsets, and its marker keeps the
                // down arrow.
                if (Element[i].type == "current")
                {
                    Ellipse ele = new Ellipse();
                    ele.Width = 82;
                    ele.Height = 82;
                    ele.Stroke = Element_Color;
                    ele.StrokeThickness = 5;
                    arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 5
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 15, 0, 0);

                    // At rotation 0 the circle sits at the symbol's Y with no extra downward
                    // shift, unlike voltage's H/6.
                    switch (Element[i].rotate)
                    {
                        case 0:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 0, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2-41
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height / 6 +20, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2  - 10
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height /6+20, 0, 0);

                            break;
                        case 90:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 +20+20
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height / 6 - 20, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 + 20 + 5 - 35
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height / 6 - 41 - 5, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 25
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 5, 0, 0);
                            break;
                        case 270:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + ele.Width / 4-20
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height + 13+120, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20+60
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height + 10, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 25
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 20, 0, 0);

                            break;
                        default:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + ele.Width / 2, Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height - 82, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20 + ele.Width / 2, Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 10, Element[i].coordinate.Y + ActualSize.Y / 2 - 20, 0, 0);

                            break;

                    }
                    ele.RenderTransform = new RotateTransform(Element[i].rotate);

                    tx.Text = Element[i].name;

                    MainCanvas.Children.Add(ele);
                }
                #endregion

                // Built like the voltage and current sources with its own offsets; the marker
                // keeps the down arrow.
                if (Element[i].type == "e")
                {
                    Ellipse ele = new Ellipse();
                    ele.Width = 82;
                    ele.Height = 82;
                    ele.Stroke = Element_Color;
                    ele.StrokeThickness = 5;
                    arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 5
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 15, 0, 0);

                    // For 270 and default the offsets are plain constants and are not derived from
                    // the circle size.
                    switch (Element[i].rotate)
                    {
                        case 0:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height / 6, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 - 41
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height / 6 + 20, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + ele.Height / 6 + 20, 0, 0);

                            break;
                        case 90:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 + 20 + 5
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height / 6 - 20, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - ele.Width / 2 + 20 + 5 - 35
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - ele.Height / 6 - 41 - 5, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 20
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 15, 0, 0);
                            break;
                        case 270:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 +10
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 30, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 +15, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 +25
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 15, 0, 0);

                            break;
                        default:
                            ele.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 35
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 10, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 15, 0, 0);
                            arrow.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 25
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 20, 0, 0);

                            break;

                    }
                    ele.RenderTransform = new RotateTransform(Element[i].rotate);

                    tx.Text = Element[i].name;

                    MainCanvas.Children.Add(ele);
                }

                // The inductor path comes from Symbol_Fig_Data.inductor. It is scaled to 0.4 on
                // one axis and 0.32 on the other, and the 5 / 0.4 = 12.5 stroke shrinks back to
                // about 5 on screen.
                if (Element[i].type == "ind")
                {
                    float scale = 0.4f;

                    TransformGroup tr_group = new TransformGroup();
                    // A TransformGroup applies its children in order, so this rotation comes
                    // before the scale added in each case.
                    tr_group.Children.Add(new RotateTransform(Element[i].rotate));

                    System.Windows.Shapes.Path ind = new System.Windows.Shapes.Path();
                    ind.Data =Geometry.Parse(Symbol_Fig_Data.inductor);
                    
                    ind.Stroke = Element_Color;
                    ind.StrokeThickness = 5 / scale;
                    tx.Text = Element[i].name;

                    // Rotations 0, 90 and 180 are handled by name; 270 and any other angle fall to
                    // default, which swaps the two scale factors.
                    switch (Element[i].rotate)
                    {
                        case 0:
                            ind.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 18 - 26
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 58, 0, 0);
                            
                            tr_group.Children.Add(new ScaleTransform(scale, scale*0.8f, 0, 0));
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 20 - 26
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 58, 0, 0);

                            break;
                        case 90:
                            ind.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 20 - 26
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 58+25, 0, 0);
                            
                            tr_group.Children.Add(new ScaleTransform(scale, scale*0.8f, 0, 0));
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 20 - 26
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 58+25, 0, 0);
                            break;
                        case 180:
                            ind.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20 + 26
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 58, 0, 0);
                            
                            tr_group.Children.Add(new ScaleTransform(scale, scale*0.8f, 0, 0));
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 20-26
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 58, 0, 0);

                            break;
                        default:
                            ind.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 +58
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 26 +20, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 58
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 26 - 20, 0, 0);
                            tr_group.Children.Add(new ScaleTransform(scale*0.8f, scale, 0, 0));
                            break;

                    }

                    // Turns and scales about the path's top-left corner, after the margin has
                    // placed it.
                    ind.RenderTransform = tr_group;

                    MainCanvas.Children.Add(ind);
                }
                // Resistor path scaled by 0.4 on both axes after the rotation; the 12.5 stroke
                // shows about 5 wide.
                if (Element[i].type == "res")
                {
                    float scale = 0.4f;

                    TransformGroup tr_group = new TransformGroup();
                    tr_group.Children.Add(new RotateTransform(Element[i].rotate));
                    tr_group.Children.Add(new ScaleTransform(scale, scale, 0.5, 0.5));

                    System.Windows.Shapes.Path ress = new System.Windows.Shapes.Path();
                    ress.Data = Geometry.Parse(Symbol_Fig_Data.resistor);

                    ress.Stroke = Element_Color;
                    ress.StrokeThickness = 5 / scale;
                    tx.Text = Element[i].name;


                    // Rotations 0, 180 and 90 are handled by name, and 270 or any other angle
                    // falls to default. In the 180 and 90 cases the label is moved back by
                    // FontSize, which is 30 here.
                    switch (Element[i].rotate)
                    {
                        case 0:
                            ress.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 37.61 - 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 48, 0, 0);

                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 37.61 - 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 48, 0, 0);

                            break;
                        case 180:
                            ress.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 48 - 8
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 48, 0, 0);

                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 48 - 8 - tx.FontSize
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 48 - tx.FontSize, 0, 0);
                            break;
                        case 90:
                            ress.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 48
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 37.61 - 3, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 48 - tx.FontSize
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 37.61 - 3, 0, 0);

                            break;
                        default:
                            ress.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 48
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 37.61 + 3, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 + 48
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 37.61 - 30, 0, 0);

                            break;

                    }
                    

                    ress.RenderTransform = tr_group;

                    MainCanvas.Children.Add(ress);
                }
                // Scale 0.9, so the stroke is set to 5 / 0.9 ≈ 5.56 and shows about 5 wide.
                if (Element[i].type == "cap")
                {
                    float scale = 0.9f;

                    TransformGroup tr_group = new TransformGroup();
                    tr_group.Children.Add(new RotateTransform(Element[i].rotate));
                    tr_group.Children.Add(new ScaleTransform(scale, scale, 0, 0));

                    System.Windows.Shapes.Path cap = new System.Windows.Shapes.Path();
                    cap.Data = Geometry.Parse(Symbol_Fig_Data.capacitor);

                    cap.Stroke = Element_Color;
                    cap.StrokeThickness = 5 / scale;
                    tx.Text = Element[i].name;

                    // 66/2 and 36/2 are integer divisions and give 33 and 18.
                    switch (Element[i].rotate)
                    {
                        case 0:
                            cap.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 66/2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 36/2, 0, 0);

                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 66/2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 36/2, 0, 0);

                            break;
                        case 90:
                            cap.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 65
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 33, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 16 - tx.FontSize
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 36/2 - tx.FontSize, 0, 0);

                            break;
                        case 180:
                            cap.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 16 - 25 - 5 - 2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 54 - 24, 0, 0);

                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 33
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 + 18 - 24, 0, 0);
                            break;
                        default:
                            cap.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 3
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 33 - 15, 0, 0);
                            tx.Margin = new Thickness(Element[i].coordinate.X + ActualSize.X / 2 - 66/2+tx.FontSize*2
                                                    , Element[i].coordinate.Y + ActualSize.Y / 2 - 18-tx.FontSize*2, 0, 0);

                            break;

                    }
                    
                    // Unlike the RenderTransform used for the other types, a LayoutTransform makes
                    // layout use the rotated and scaled bounds, so the margin places the top-left
                    // of that transformed box.
                    cap.LayoutTransform  = tr_group;

                    MainCanvas.Children.Add(cap);
                }

                // The marker turns with the symbol about its own top-left corner.
                arrow.RenderTransform = new RotateTransform(Element[i].rotate);


                // Label and marker are added after the symbol's shape, so they are drawn above it.
                MainCanvas.Children.Add(tx);
                MainCanvas.Children.Add(arrow);
            }

            // Only flags named 0 get a ground glyph; any other flag adds nothing to the canvas.
            for (int i = 0; i < Flag.Count; i++)
            {
                if (Flag[i].name == "0")
                {
                    float scale = 0.5f;

                    TransformGroup tr_group = new TransformGroup();
                    // Half-size ground path; the 3 / 0.5 = 6 stroke shows 3 wide.
                    tr_group.Children.Add(new ScaleTransform(scale, scale, 0, 0));

                    System.Windows.Shapes.Path gnd = new System.Windows.Shapes.Path();
                    gnd.Data = Geometry.Parse(Symbol_Fig_Data.gnd);

                    gnd.Stroke = Element_Color;
                    gnd.StrokeThickness = 3 / scale;

                    // The path's top-left sits 25.88 left of the flag point and 16.75 - 5 = 11.75
                    // above it.
                    gnd.Margin = new Thickness(Flag[i].coordinate.X + ActualSize.X / 2 - 25.88
                                            , Flag[i].coordinate.Y + ActualSize.Y / 2 - 16.75+5, 0, 0);

                    MainCanvas.Children.Add(gnd);
                }
            }

            // Writes the viewer's scroll extents to the console, then moves both scroll offsets
            // back to the top-left.
            Console.WriteLine("{0},{1}", this.CanvasView.ScrollableHeight, this.CanvasView.ScrollableWidth);
            this.CanvasView.ScrollToVerticalOffset(0);
            this.CanvasView.ScrollToHorizontalOffset(0);
        }
        #endregion


        /// <summary>
        /// ActualSize already holds the parsed sheet size from the constructor. The zoom is the
        /// larger of the window-to-sheet width and height ratios, times 0.7. Example: a 1000 by 700
        /// window and a 980 by 780 sheet give max(1.020, 0.897) × 0.7 ≈ 0.714, so the canvas
        /// becomes about 1400 by 1114. The watcher starts last, so no reload can run before the
        /// first draw.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DrawLine();

            this.slider.Value = Math.Max(this.ActualWidth / ActualSize.X, this.ActualHeight / ActualSize.Y) * 0.7;
            Console.WriteLine("{0}",this.slider.Value);
            InitWatcher();

        }

        private void btn_minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState =  WindowState.Minimized;
        }

        /// <summary>
        /// Switches between maximized and normal; a minimized window becomes maximized.
        /// </summary>
        private void btn_maxiimize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// InitWatcher creates the watcher and the timer together, so checking one covers both; a
        /// window closed before Loaded has neither.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // A closed window stops watching its file, so no reload runs for it.
            if (this.WatchAsc != null)
            {
                this.WatchAsc.Dispose();
                this.WaitingFileReleaseTimer.Stop();
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Copies the canvas at its current zoomed size, not at the sheet size.
        /// </summary>
        private void btn_Capture_Click(object sender, RoutedEventArgs e)
        {
            CopyUIElementToClipboard(this.MainCanvas);
        }



        /// <summary>
        /// Renders the element at 96 DPI into a bitmap of its rounded actual size and places the
        /// bitmap on the clipboard. The element is painted through a VisualBrush into a rectangle
        /// at the origin, so the image starts at the element's own top-left corner. Example: a
        /// 1400.4 by 1114.3 canvas gives a 1400 by 1114 pixel image.
        /// </summary>
        public static void CopyUIElementToClipboard(FrameworkElement element)
        {
            double actualHeight = element.ActualHeight;
            double actualWidth = element.ActualWidth;
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Round(actualWidth), (int)Math.Round(actualHeight), 96, 96, PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new Point(), new Size(actualWidth, actualHeight)));
            }

            // Rendering comes after the using block closes the DrawingContext, which is when the
            // drawn rectangle is committed to the visual.
            bmp.Render(dv);
            System.Windows.Clipboard.SetImage(bmp);
        }

    }
}
