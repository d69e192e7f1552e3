/*
 * Builds PDF output with PdfSharp by appending pages of AcroForm templates filled from field
 * objects, then saves the result and opens or prints it. An instance holds one target document:
 * Neu starts it empty from an embedded blank PDF, each PDF_einfügen fills a template from a
 * clsFelder subclass and appends chosen pages, and Speichern writes and disposes it and records
 * the path that the instance versions of Drucken, Öffnen and the viewer methods use. Field names
 * get a suffix per insertion so repeated templates keep separate values. Other helpers generate a
 * clsFelder subclass from a template, fill fields with their own names for inspection, or replace
 * spaces and hyphens in field names; the first two replace the current document.
 */
using System;
using System.Linq;

using System.Data.OleDb;
using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.IO;

namespace Dorririo.VelreNor.FrameWork.PDF
{
    public class clsPDF : IDisposable
    {
      /// <summary>
      /// Counts PDF_einfügen calls since Neu and supplies the suffix added to field names.
      /// </summary>
      private int AnzElemente = 0;
      private PdfDocument _Doc = null;
      /// <summary>
      /// Set by Speichern and empty until then.
      /// </summary>
      private string ZielDatei = "";

      public clsPDF()
      {
        Neu();
      }

      public void Neu()
      {
        AnzElemente = 0;
        // The blank PDF is an embedded resource named by this class's namespace plus .Leer.pdf;
        // its pages are removed so that only inserted pages remain.
        _Doc = PdfReader.Open(GetStream(this.GetType().Assembly, this.GetType().Namespace + ".Leer.pdf"), PdfDocumentOpenMode.Modify);
        while (_Doc.Pages.Count > 0) _Doc.Pages.RemoveAt(0);
      }

      public System.IO.Stream GetStream(System.Reflection.Assembly pAssembly, String PDFDatei)
      {
        // Manifest resource names are namespace-qualified; GetManifestResourceStream returns null
        // when no resource has that name.
        return pAssembly.GetManifestResourceStream(PDFDatei);      
      }

      public void FieldKlasse_in_Zwischenablage(String PDFDatei)
      {
        // The generated class is named after the file without extension, e.g. C:\x\Rechnung.pdf
        // gives Rechnung.
        FieldKlasse_in_Zwischenablage(System.IO.Path.GetFileNameWithoutExtension(PDFDatei), new System.IO.FileStream(PDFDatei, System.IO.FileMode.Open, System.IO.FileAccess.Read));
      }

      public void FieldKlasse_in_Zwischenablage(System.Reflection.Assembly pAssembly, String PDFDatei)
      {
        FieldKlasse_in_Zwischenablage(System.IO.Path.GetFileNameWithoutExtension(PDFDatei), GetStream(pAssembly, PDFDatei));        
      }


      public void FieldKlasse_in_Zwischenablage(String PDFName, System.IO.Stream objIOStream)
      {

        List<String> lstFelder = new List<string>();
        _Doc = PdfReader.Open(objIOStream, PdfDocumentOpenMode.Modify);

        // Felder ermitteln
        for (int Index = 0; Index < _Doc.AcroForm.Fields.Count(); Index++)
        {
          lstFelder.Add(_Doc.AcroForm.Fields[Index].Name); ;
        }
        _Doc.Close();

        // The output derives from clsPDF.clsFelder and declares each form field as a public string
        // set to an empty string, matching the public fields PDF_einfügen reads. The names are
        // sorted, and they must already be valid C# identifiers for the text to compile.
        string sOut = ("\tpublic class " + PDFName + ": " + this.GetType().Namespace + ".clsPDF.clsFelder" + "\n\r" + "\t{" + "\n\r");

        lstFelder.Sort();
        foreach (String Felder in lstFelder)
        {
          sOut += ("\t\tpublic string " + Felder + " = \"\";" + "\n\r");
        }
        sOut += ("\t}" + "\n\r");

        // Clipboard access requires an STA thread, as a WinForms UI thread is.
        System.Windows.Forms.Clipboard.Clear();
        System.Windows.Forms.Clipboard.SetText(sOut);
        System.Windows.Forms.MessageBox.Show("Field-Klasse wurden in die Zwischenablage kopiert!");
      }


      public void FeldInfos_ausgeben(String PDFDatei, bool bDrucken = false)
      {
        FeldInfos_ausgeben(new System.IO.FileStream(PDFDatei, System.IO.FileMode.Open, System.IO.FileAccess.Read), bDrucken);        
      }

      public void FeldInfos_ausgeben(System.Reflection.Assembly pAssembly, String PDFDatei, bool bDrucken = false)
      {
        FeldInfos_ausgeben(GetStream(pAssembly, PDFDatei), bDrucken);
      }


      public void FeldInfos_ausgeben(System.IO.Stream objIOStream, bool bDrucken = false)
      {
        _Doc = PdfReader.Open(objIOStream, PdfDocumentOpenMode.Modify);

        // Felder ermitteln
        for (int Index = 0; Index < _Doc.AcroForm.Fields.Count(); Index++)
        {
          // Each field shows its own name, so the saved PDF reveals which field sits where.
          _Doc.AcroForm.Fields[Index].Value = new PdfString(_Doc.AcroForm.Fields[Index].Name);
        }
        // Speichern has already shown any save error, so on false nothing is opened.
        if (Speichern())
        {
          if (bDrucken)
            this.Drucken();
          else
            this.Öffnen();
        }
      }


      public void PDF_einfügen(System.Reflection.Assembly pAssembly, String PDFDatei, clsFelder pFelder, params int[] Seiten)
      {
        PDF_einfügen(GetStream(pAssembly, PDFDatei), pFelder, Seiten);        
      }

      public void PDF_einfügen(String PDFDatei, clsFelder pFelder, params int[] Seiten)
      {
        PDF_einfügen(new System.IO.FileStream(PDFDatei, System.IO.FileMode.Open, System.IO.FileAccess.Read), pFelder, Seiten);                
      }

      public void PDF_einfügen(System.IO.Stream objIOStream, clsFelder pFelder, params int[] Seiten)
      {
        // Import mode lets pages of this document be added to the target document.
        PdfDocument pdfOut = PdfReader.Open(objIOStream, PdfDocumentOpenMode.Import);
        PdfAcroForm form = pdfOut.AcroForm;

        // Public fields of the clsFelder subclass are matched to form fields by exact name, and
        // fields without a match are ignored. Null becomes empty text, DateTime a short date,
        // decimal and decimal? the "n" format (1234.5 becomes 1,234.50 in an English culture), and
        // anything else ToString.
        foreach (System.Reflection.FieldInfo pField in pFelder.GetType().GetFields())
        {
          if (form.Fields.Names.Contains(pField.Name))
          {
            if (pField.GetValue(pFelder) == null)
              form.Fields[pField.Name].Value = new PdfString(string.Empty);
            else if (pField.FieldType == typeof(DateTime))
              form.Fields[pField.Name].Value = new PdfString(((DateTime)pField.GetValue(pFelder).toDate(false)).ToShortDateString());
            else if (pField.FieldType == typeof(Decimal) || pField.FieldType == typeof(Decimal?))
              form.Fields[pField.Name].Value = new PdfString(pField.GetValue(pFelder).toDec().ToString("n"));                        
            else form.Fields[pField.Name].Value = new PdfString(pField.GetValue(pFelder).ToString());                        
          }
        }

        // After filling, every field is renamed with a _n suffix, e.g. Name becomes Name_2 on the
        // second insertion, so two copies of one template do not share a single field in the
        // merged document.
        AnzElemente++;
        for (int Index = 0; Index < form.Fields.Count(); Index++)
          form.Fields[Index].Elements.SetString(PdfAcroField.Keys.T, form.Fields[Index].Name + "_" + AnzElemente);

        // No page numbers means all pages. The numbers are 1-based, so Seiten {2} appends only the
        // template's second page.
        if (Seiten.Length == 0)
        {
          Array.Resize(ref Seiten, pdfOut.PageCount);
          for (int Index = 0; Index < Seiten.Length; Index++) Seiten[Index] = Index + 1;
        }
        for (int Index = 0; Index < Seiten.Length; Index++)
        {
          PdfPage page2 = pdfOut.Pages[Seiten[Index] - 1];
          _Doc.AddPage(page2);
        }
        pdfOut.Dispose();
							
      }


      public bool Speichern(String pDatei = "")
      {
        // Without a path, the name of a new temp file is used with its extension changed to .pdf;
        // GetTempFileName also creates an empty .tmp file.
        if (string.IsNullOrEmpty(pDatei))
          pDatei = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(System.IO.Path.GetTempFileName(), "pdf"));        

        // Recorded before saving, so ZielDatei holds the path even when the save fails.
        ZielDatei = pDatei;
        try
        {
          if (System.IO.File.Exists(pDatei)) System.IO.File.Delete(pDatei);
          _Doc.Save(pDatei);
          // The document is closed and disposed here, so another round of inserts needs Neu first.
          _Doc.Close();
          _Doc.Dispose();          
          return true;
        }
        catch (Exception e)
        {
          // Errors are shown to the user and reported as false instead of being thrown.
          System.Windows.Forms.MessageBox.Show(e.Message);
          return false;
        }


      }


      public void Drucken()
      {
        Drucken(ZielDatei);                
      }

      
      /// <summary>
      /// First tries silent printing through the bundled viewer via PDF_anzeigen. Only when that
      /// process cannot start does it use the shell print verb of the default handler, wait up to
      /// 10 seconds, and then kill that process.
      /// </summary>
      public static void Drucken(String pDatei)
      {
        if (!System.IO.File.Exists(pDatei))
        {    
          System.Windows.Forms.MessageBox.Show("Die angegebene Datei" + System.Environment.NewLine + System.Environment.NewLine + pDatei + System.Environment.NewLine + System.Environment.NewLine + "konnte nicht gefunden werden!");
          return;
        }
        // Stays 0 unless the shell process was started, so the finally block only kills a process
        // launched by this method.
        int id = 0;
        try
        {
          if (!PDF_anzeigen(pDatei,false,false))
          {
            using (System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
              process.StartInfo.Verb = "print";
              process.StartInfo.FileName = pDatei;
              process.StartInfo.CreateNoWindow = true;
              process.StartInfo.UseShellExecute = true;
              process.StartInfo.ErrorDialog = true;
              process.Start();
              id = process.Id;

              process.WaitForExit(10000);
            }
          }
          return;
        }        
        catch {
          return;
        }
        finally
        {
          if (id != 0)
            killProcessById(id);
        }        
      }

      /// <summary>
      /// Searches the running processes for the id and kills the first match; if the process has
      /// already exited, nothing happens.
      /// </summary>
      private static void killProcessById(int id)
      {
        foreach (var p in System.Diagnostics.Process.GetProcesses())
        {
          if (p.Id == id)
          {
            p.Kill();
            return;
          }
        }
        return;
      }

      public void Öffnen()
      {
        Öffnen(ZielDatei);                
      }
            

      public static void Öffnen(String pDatei = "")
      {        
        // On .NET Framework UseShellExecute defaults to true, so the file opens in its associated
        // application.
        new System.Diagnostics.Process() { StartInfo = { FileName = pDatei } }.Start();
      }

      /// <summary>
      /// Replaces spaces and then hyphens in field names with underscores and saves over the same
      /// file; "Kunde Nr" becomes "Kunde_Nr".
      /// </summary>
      public void Konvertieren(String PDFDatei)
      {
        PdfDocument pdfOut = PdfReader.Open(PDFDatei, PdfDocumentOpenMode.Modify);
        
        // Felder ermitteln
        for (int Index = 0; Index < pdfOut.AcroForm.Fields.Count(); Index++)
        {
          if (pdfOut.AcroForm.Fields[Index].Name.Contains(" ")) pdfOut.AcroForm.Fields[Index].Elements.SetString(PdfAcroField.Keys.T, pdfOut.AcroForm.Fields[Index].Name.Replace(" ", "_"));
          if (pdfOut.AcroForm.Fields[Index].Name.Contains("-")) pdfOut.AcroForm.Fields[Index].Elements.SetString(PdfAcroField.Keys.T, pdfOut.AcroForm.Fields[Index].Name.Replace("-", "_"));
        }

        pdfOut.Save(PDFDatei);              		
				pdfOut.Close();
				pdfOut = null;
				
      }

      public void NeedApperiances(String PDFDatei)
      {
        PdfDocument pdfOut = PdfReader.Open(PDFDatei, PdfDocumentOpenMode.Modify);
        // Saves the re-read document under the name plus x, e.g. a.pdf becomes a.pdfx, and leaves
        // the source file unchanged.
        pdfOut.Save(PDFDatei + "x");
				pdfOut.Close();
		}


      public void PDF_anzeigen()
      {
        PDF_anzeigen(ZielDatei,true,false);
      }

      public static bool PDF_anzeigen(String PDFDatei, bool bMitVorschau = true, bool bPrintDialog = false, bool bWait = true)
      {
        // Starts the viewer executable from the common application data folder with the quoted
        // file path. Without preview, -print-dialog or -print-to-default with -exit-when-done make
        // it print and close.
        System.Diagnostics.Process p = new System.Diagnostics.Process();
        p.StartInfo.Arguments = "\"" + PDFDatei + "\"";
        if (!bMitVorschau)
        {
          if (bPrintDialog)
            p.StartInfo.Arguments += " -print-dialog -exit-when-done";
          else
            p.StartInfo.Arguments += " -print-to-default -exit-when-done";
        }
        p.StartInfo.FileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Quaviro\SumatraPDF.exe");
        p.StartInfo.UseShellExecute = false;
        if (SystemInfos.OSVersionInfo.IsWindows7OrGreater) p.StartInfo.Verb = "runas";
        
        // Returns false only when the process cannot start, which is how Drucken decides to fall
        // back; with bWait it blocks until the viewer exits.
        try
        {
          p.Start();
          if (bWait) p.WaitForExit();
          return true;
        }        
        catch (Exception)
        {
          return false;
        }
        
      }

      public void PDF_extern_anzeigen()
      {
        PDF_extern_anzeigen(ZielDatei,true);
      }

      public static bool PDF_extern_anzeigen(String PDFDatei, bool bMitVorschau = true, bool bWait = true)
      {
        System.Diagnostics.Process p = new System.Diagnostics.Process();
        p.StartInfo.Arguments = "\"" + PDFDatei + "\"";

        // With preview the file opens through its shell association, requesting elevation on
        // Windows 7 or later; without preview the print verb runs in a hidden window.
        if (bMitVorschau)
        {
          p.StartInfo.UseShellExecute = true;
          if (SystemInfos.OSVersionInfo.IsWindows7OrGreater) p.StartInfo.Verb = "runas";
        }
        else
        {
          p.StartInfo.Arguments += String.Format("/p /h {0}", PDFDatei);
          p.StartInfo.CreateNoWindow = true;
          p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
          p.StartInfo.Verb = "print";
        }
        p.StartInfo.FileName = PDFDatei;



        try
        {
          p.Start();
          if (bWait) p.WaitForExit();
          return true;
        }
        catch (Exception)
        {
          // If starting fails, a plain Process.Start on the path is tried, and false comes back
          // only when that fails too.
          try
          {
            System.Diagnostics.Process.Start(PDFDatei);
            return true;
          }
          catch (Exception)
          {
            return false;
          }
        }
      }

      public void Dispose()
      {
      }


      /// <summary>
      /// The public instance fields of a subclass are the values PDF_einfügen writes into the form
      /// fields of the same name; Feld gives access to one of them by name.
      /// </summary>
      public abstract class clsFelder
      {
        public clsFeld Feld(String pName)
        {
          return new clsFeld(this, pName);
        }
      }
      public class clsFeld
      {
        internal clsFelder _Felder = null;
        private String _FeldName = "";

        public clsFeld(clsFelder pFelder, String pFeldName)
        {
          _FeldName = pFeldName;
          _Felder = pFelder;
        }
      
        /// <summary>
        /// Every access reads or writes the public instance field through reflection; for an
        /// unknown name GetField returns null and the access throws NullReferenceException.
        /// </summary>
        public object Value
        {
          get
          {
            return _Felder.GetType().GetField(_FeldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(_Felder);
          }
          set
          {
            _Felder.GetType().GetField(_FeldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).SetValue(_Felder, value);
          }
        }
      }
    }     
}
