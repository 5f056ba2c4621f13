/*
 * Defines a LINQ to SQL data context with one table of app version rows, whose entity raises
 * PropertyChanged when its properties are set.
 */
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace LanvaZo.Model
{
   /// <summary>
   /// LINQ to SQL context over the local database; LannolinVersion is the only table it exposes.
   /// </summary>
   public  class LannolinDataContext:DataContext
   {
       /// <summary>
       /// LINQ to SQL fills this public Table field when the context is constructed, and queries
       /// and inserts go through it.
       /// </summary>
       public Table<LannolinVersion> LannolinVersion;

       public LannolinDataContext(string connectionString)
           :base(connectionString)
       { 
       
       }
   }

   [Table]
   public class LannolinVersion : INotifyPropertyChanged
   {
       #region 属性

       private int _id;

       /// <summary>
       /// The database assigns Id on insert; this setter raises PropertyChanged even when the value
       /// is unchanged, unlike the other setters.
       /// </summary>
       [Column(DbType = "INT NOT NULL IDENTITY", IsDbGenerated = true, IsPrimaryKey = true)]
       public int Id
       {
           get
           {
               return _id;
           }
           set
           {
               _id = value;
               NotifyPropertyChanged("Id");
           }
       }


       private string _appVersion;
       [Column]
       public string AppVersion
       {
           get
           {
               return _appVersion;
           }
           set
           {
               if (_appVersion !=value)
               { 
                   _appVersion =value;
                   NotifyPropertyChanged("AppVersion");
               }
           }
       }


       private string _appComment;
       /// <summary>
       /// Without a Column attribute this property is not mapped, so its value is not stored in the
       /// table.
       /// </summary>
       public string AppComment
       {
           get
           {
               return _appComment;
           }
           set
           {
               if (_appComment != value)
               {
                   _appComment = value;
                   NotifyPropertyChanged("AppComment");
               }
           }
       
       }
       #endregion


       #region 事件
      public event PropertyChangedEventHandler PropertyChanged;
       /// <summary>
       /// Raises PropertyChanged for the given name only when a handler is attached.
       /// </summary>
       private void NotifyPropertyChanged(string propertyName)
       {
          if (null != PropertyChanged)
           { 
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
           }
       }
       #endregion

   }
}
