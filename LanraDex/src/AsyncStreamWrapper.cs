/*
 * Wraps one stream for line-based text exchange: a background thread started in the constructor
 * reads lines and raises ReadLine for each, while WriteLine writes from the caller's thread. When
 * the stream ends or a read fails, that thread calls Close, which closes writer and reader and
 * raises StreamClosed.
 */
using System.Threading;
using System.IO;       //TextReader TextWriter StreamReader StreamWriter FileStream
namespace LanraDex
{
    public delegate void ReadLineDelegate(string s);
    public delegate void StreamClosedDelegate();
    public class AsyncStreamWrapper
{
    private StreamWriter sw = null;
    private StreamReader sr = null;

    private Thread t;

    public event ReadLineDelegate ReadLine;
    public event StreamClosedDelegate StreamClosed;

    public AsyncStreamWrapper(Stream s)
    {
      
      sw = new StreamWriter(s);
      sr = new StreamReader(s);

      t=new Thread(DoWork);
      t.Start();
    }

    public void Close()
    {
      if(sw!=null)
        sw.Close();

      sw=null;

      if(sr!=null)
        sr.Close();
      sr=null;

      if(StreamClosed!=null)
        StreamClosed();
    }

    private void DoWork()
    {

      // Reading stops on end of stream (a null line), on any read exception, or once Close has
      // cleared the reader.
      bool reading=true;
      while(reading)
      {
        if(sr==null)
          break;
        try
        {

          string s=sr.ReadLine();
          if(s==null) 
            { reading=false; }
          else
            {  
              if(ReadLine!=null)
                ReadLine(s); 
            }
        }
        catch
        {
          break;
        }
      }
      Close();
    }

    public void WriteLine(string s)
    {
      if(sw!=null)
      {
        sw.WriteLine(s);
        // Flushing sends each line at once instead of leaving it in the writer's buffer.
        sw.Flush();
      }
    }
}
}
