/*
 * Sizes and places the frame of this control from LayoutRoot's size: four border lines, a centred
 * rotate line and the clip image, each keeping a 50-unit strip clear at the bottom.
 * LayoutRoot.Width and Height must be numbers before UpdateData is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Face_Photo
{
    public partial class Circle : UserControl
    {
        public Circle()
        {
            InitializeComponent();
        }

        public void UpdateData()
        {
            try
            {
                //数据初始化
                double width = LayoutRoot.Width;
                double height = LayoutRoot.Height;
                int LeftX = 17;
                int TopY = 10;
                int BorderMargin = 20;
                //底部直线的位置
                LineBottom.X1 = LeftX;
                // With height 200, the top line sits at y=10 and the bottom line at y=140.
                LineBottom.Y1 = height - TopY - 50;
                LineBottom.X2 = width - LeftX;//靠近最右边，留出矩形的位置
                LineBottom.Y2 = height - TopY - 50;
                //顶部直线的位置
                LineTop.X1 = LeftX;
                LineTop.Y1 = TopY;
                LineTop.X2 = width - LeftX;//靠近最右边，留出矩形的位置
                LineTop.Y2 = TopY;
                //左边直线的位置
                LineLeft.X1 = TopY;
                LineLeft.Y1 = LeftX;
                LineLeft.X2 = TopY;
                LineLeft.Y2 = height - LeftX - 50;//靠近最底部，留出矩形的位置
                //右边直线的位置
                LineRight.X1 = width - TopY;
                LineRight.Y1 = LeftX;
                LineRight.X2 = width - TopY;
                LineRight.Y2 = height - LeftX - 50;//靠近最底部，留出矩形的位置
                //旋转点的坐标
                RotateLine.X1 = width / 2;
                RotateLine.X2 = width / 2;

                // For 300x200 the image becomes 280x130.
                ClipImage.Width = width - BorderMargin;
                ClipImage.Height = height - BorderMargin - 50;//留出矩形的位置
                ClipImage.Margin = new Thickness(10, 60, 0, 0);

            }
            catch { }
        }
    }
}
