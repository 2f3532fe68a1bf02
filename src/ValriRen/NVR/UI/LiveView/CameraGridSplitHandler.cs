/*
 * Arranges an array of camera containers in a WPF Grid according to a named split layout. SetSplit
 * clears the grid's row and column definitions and adds new ones. It then sets each container's
 * row, column and span attached properties, either in a uniform row-major pattern or in the fixed
 * six and ten layouts that have enlarged tiles. Finally it makes the containers used by the layout
 * visible, records the previous and new layout names, and sets the scroll flags that the caller
 * reads. The containers belong to the caller; this class only sets their placement and visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.LiveView
{


public class CameraGridSplitHandler
{
  /// <summary>
  /// Holds the name passed to the latest SetSplit call, even when that name matched no layout; it
  /// is empty before the first call.
  /// </summary>
  public string CurrentSplit { get; set; }
  public string LastSplit { get; set; }

  /// <summary>
  /// SetSplit resets this to false on every call and sets it to true only for the Filmstrip
  /// layouts.
  /// </summary>
  public bool DisplayVerticalScroll
   {
      get { return _DisplayVerticalScroll; }
        set{ _DisplayVerticalScroll = value; }
   }

  /// <summary>
  /// SetSplit resets this to false, and none of the shown code sets it back to true.
  /// </summary>
  public bool DisplayHorizontalScroll
   {
      get { return _DisplayHorizontalScroll; }
        set{ _DisplayHorizontalScroll = value; }
   }

  bool _DisplayVerticalScroll =false;
  bool _DisplayHorizontalScroll =false; 
    
  public CameraGridSplitHandler()
  {
     CurrentSplit = string.Empty;
     LastSplit    = string.Empty;
  }

  /// <summary>
  /// Only the definitions are removed, so the children keep their row and column values and all
  /// fall into the one remaining cell.
  /// </summary>
  public void Clear(Grid grid)
  {
    _RemoveGridRowsCols(grid);
  }

  void _RemoveGridRowsCols(Grid grid)
  {
   grid.ColumnDefinitions.Clear();
   grid.RowDefinitions.Clear();   
  }  

  /// <summary>
  /// Places containers in row-major order, so index = row * columns + column; in a 3x3 grid, index
  /// 5 lands in row 1, column 2. The array needs at least columns * rows elements.
  /// </summary>
  void _AddColumnsRows(Grid grid,UIElement[] camera_container,int columns,int rows)
  {
     _DrawColumns(grid,columns);  
     _DrawRows(grid,rows);  
    
     int index = 0;
     for(int row = 0; row < rows; row++)
        for(int column = 0; column < columns; column++)
        {
           Grid.SetColumn(camera_container[index],column);
           Grid.SetRow(camera_container[index],row);
           Grid.SetColumnSpan(camera_container[index],1);
           Grid.SetRowSpan(camera_container[index],1);
           index++;
        }
  }

  public void SetSplit(string split_name,Grid grid,UIElement[] camera_container,int selected_index)
  {
   _DisplayHorizontalScroll =false;
   _DisplayVerticalScroll   =false;
   _RemoveGridRowsCols(grid);

   // Counts how many leading containers are made visible at the end; an unknown name leaves it at
   // 0, so the grid is only cleared.
   int cols_rows =0;

   // No definitions are added here, so the grid acts as one cell. A selected_index of -1 means
   // nothing is selected, and the first container is shown instead.
   if(split_name == "1") 
    {
     cols_rows = 1;

     if(selected_index > -1)
        camera_container[selected_index].Visibility = Visibility.Visible; 
       else
        camera_container[0].Visibility = Visibility.Visible; 
    }

   if(split_name == "4") 
    {
     cols_rows = 4;
     _AddColumnsRows(grid,camera_container,2,2);
    }

   if(split_name == "6") 
    {
     cols_rows = 6;
     _DoSixSplit(grid,camera_container);
    }

   if(split_name == "9") 
    {
     cols_rows = 9;
     _AddColumnsRows(grid,camera_container,3,3);
    }
    
   if(split_name == "10") 
    {
     cols_rows = 10;
     _DoTenSplit(grid,camera_container);
    }

   if(split_name == "16") 
    {
     cols_rows = 16;
     _AddColumnsRows(grid,camera_container,4,4);
    }

   if(split_name == "36") 
    {
     cols_rows = 36;
     _AddColumnsRows(grid,camera_container,6,6);
    }

   if(split_name == "49") 
    {
     cols_rows = 49;
     _AddColumnsRows(grid,camera_container,7,7);
    }

   if(split_name == "64") 
    {
     cols_rows = 64;
     _AddColumnsRows(grid,camera_container,8,8);
    }

   // Filmstrip layouts keep 4 columns, with rows = count / 4, so 36 gives 9 rows; the grid grows
   // taller than the view, which is why vertical scrolling is flagged.
   if(split_name == "Filmstrip 36") 
    {
     cols_rows = 36;
     _AddColumnsRows(grid,camera_container,4,9);
    _DisplayVerticalScroll =true;
    }

   if(split_name == "Filmstrip 64") 
    {
     cols_rows = 64;
     _AddColumnsRows(grid,camera_container,4,16);
    _DisplayVerticalScroll =true;
    }

   if(split_name == "Filmstrip 128") 
    {
     cols_rows = 128;
     _AddColumnsRows(grid,camera_container,4,32);
    _DisplayVerticalScroll =true;
    }

   if(split_name == "Filmstrip 256") 
    {
     cols_rows = 256;
     _AddColumnsRows(grid,camera_container,4,64);
    _DisplayVerticalScroll =true;
    }

   // Skips the single layout, whose visibility was handled above.
   if(cols_rows > 1)
    for(int i = 0; i < cols_rows; i++)
       camera_container[i].Visibility = Visibility.Visible; 

   // LastSplit must be read from CurrentSplit before CurrentSplit is overwritten.
   LastSplit    = CurrentSplit;
   CurrentSplit = split_name;
  }

  /// <summary>
  /// New definitions use the default star sizing, so the columns share the width equally.
  /// </summary>
  void _DrawColumns(Grid grid,int columns)
  {
    for(int i = 0; i < columns; i++)
    {
       ColumnDefinition col = new ColumnDefinition();
       grid.ColumnDefinitions.Add(col);
    }
  }

  void _DrawRows(Grid grid,int rows)
  {
    for(int i = 0; i < rows; i++)
    {
       RowDefinition row = new RowDefinition();
       grid.RowDefinitions.Add(row);
    }
  }

  /// <summary>
  /// Uses a 3x3 grid where container 0 covers the top-left 2x2 block, containers 1 and 2 fill the
  /// right column, and containers 3 to 5 fill the bottom row.
  /// </summary>
  void _DoSixSplit(Grid grid,UIElement[] camera_container)
  {
    _DrawColumns(grid,3);
    _DrawRows(grid,3);
    Grid.SetColumn(camera_container[0],0);
    Grid.SetRow(camera_container[0],0);
    Grid.SetColumnSpan(camera_container[0],2);
    Grid.SetRowSpan(camera_container[0],2);
    Grid.SetColumn(camera_container[1],2);
    Grid.SetRow(camera_container[1],0);
    Grid.SetColumnSpan(camera_container[1],1);
    Grid.SetRowSpan(camera_container[1],1);
    Grid.SetColumn(camera_container[2],2);
    Grid.SetRow(camera_container[2],1);
    Grid.SetColumn(camera_container[3],0);
    Grid.SetRow(camera_container[3],2);
    Grid.SetColumn(camera_container[4],1);
    Grid.SetRow(camera_container[4],2);
    Grid.SetColumn(camera_container[5],2);
    Grid.SetRow(camera_container[5],2);
  }

  /// <summary>
  /// Uses a 4x4 grid where containers 0 and 1 each cover a 2x2 block in the top half, and
  /// containers 2 to 9 fill the bottom two rows from left to right.
  /// </summary>
  void _DoTenSplit(Grid grid,UIElement[] camera_container)
  {
    _DrawColumns(grid,4);
    _DrawRows(grid,4);
    Grid.SetColumn(camera_container[0],0);
    Grid.SetRow(camera_container[0],0);
    Grid.SetColumnSpan(camera_container[0],2);
    Grid.SetRowSpan(camera_container[0],2);
  
    Grid.SetColumn(camera_container[1],2);
    Grid.SetRow(camera_container[1],0);
    Grid.SetColumnSpan(camera_container[1],2);
    Grid.SetRowSpan(camera_container[1],2);
  
    Grid.SetColumn(camera_container[2],0);
    Grid.SetRow(camera_container[2],2);
  
    Grid.SetColumn(camera_container[3],1);
    Grid.SetRow(camera_container[3],2);
  
    Grid.SetColumn(camera_container[4],2);
    Grid.SetRow(camera_container[4],2);
  
    Grid.SetColumn(camera_container[5],3);
    Grid.SetRow(camera_container[5],2);
  
    Grid.SetColumn(camera_container[6],0);
    Grid.SetRow(camera_container[6],3);
    
    Grid.SetColumn(camera_container[7],1);
    Grid.SetRow(camera_container[7],3);
    
    Grid.SetColumn(camera_container[8],2);
    Grid.SetRow(camera_container[8],3);
    
    Grid.SetColumn(camera_container[9],3);
    Grid.SetRow(camera_container[9],3);

  }

}


}
