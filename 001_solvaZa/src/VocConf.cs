/*
 * Loads message texts from dictSdkTTS.xml into row 0 of the vocab tables of several classes at
 * construction. The constructor first opens the file only to check that it exists, then calls
 * letVoc, which parses the document through readDocument. DefConst.loc is set to 0 only if letVoc
 * returns, and every failure is silently swallowed.
 */
using System;
using System.IO;
using System.Xml;

namespace solvaZa
{
	/// <summary>
	/// lettore file dictSdkTTS all'avvio ttsman.
	/// </summary>
	public class VocConf
	{
		private XmlDataDocument conFDocum = null;
		private XmlElement conFElem = null;
		private XmlReader xReader = null;

		private FileStream fvoc = null;
		StreamReader reader = null;

		public VocConf()
		{
			try
			{
			fvoc = System.IO.File.OpenRead("dictSdkTTS.xml");
			reader = new StreamReader(fvoc);
			reader.Close();
			fvoc.Close();
			try
			{
				letVoc();
				DefConst.loc = 0;
			}
			catch (Exception)
			{
			}
			} catch (Exception)
			{}
		} // VocConf


		private void letVoc()
		{
			readDocument();
			conFElem = (XmlElement)conFDocum.SelectSingleNode("//TTSMAN");
			int i = 0;
			try
			{
				// GetAttribute yields an empty string for a missing attribute, so each such loop
				// ends only when the index passes the array's last column and throws; a missing
				// section node ends it at once through a null reference.
				while (true)
				{
					Ttsman.vocab[0, i] = conFElem.GetAttribute("itemT" + i.ToString()).Trim();
					i++;
				}
			}
			catch (Exception)
			{
			}

			conFElem = (XmlElement)conFDocum.SelectSingleNode("//HWO");
			int j = 0;
			try
			{
				while (true)
				{
					Hwobject.vocab[0, j] = conFElem.GetAttribute("itemH" + j.ToString()).Trim();
					j++;
				}
			} 
			catch (Exception) 
			{ }

			conFElem = (XmlElement)conFDocum.SelectSingleNode("//MASTER");
			int l = 0;
			try
			{
				while (true)
				{
					Master.vocab[0, l] = conFElem.GetAttribute("itemM" + l.ToString()).Trim();
					l++;
				}
			}
			catch (Exception) 
			{ }

			conFElem = (XmlElement)conFDocum.SelectSingleNode("//VC");
			int m = 0;
			try
			{
				while (true)
				{
					Vac.vocab[0, m] = conFElem.GetAttribute("itemV" + m.ToString()).Trim();
					// Vsc shares the vac texts, copied entry by entry.
					Vsc.vocab[0, m] = Vac.vocab[0, m];
					m++;
				}
			}
			catch (Exception) 
			{ }


			conFElem = (XmlElement)conFDocum.SelectSingleNode("//CONFIG");
			int n = 0;
			try
			{
				while (true)
				{
					solvaZa.configuratore.VocConfC.vocab[n] = conFElem.GetAttribute("itemC" + n.ToString()).Trim();
					n++;
				}
			}
			catch (Exception) { }
		} // letVoc


		private void readDocument()
		{
			try
			{
				conFDocum = new XmlDataDocument();
				xReader = XmlReader.Create("dictSdkTTS.xml");
				conFDocum.Load(xReader);
				xReader.Close();
			}
			catch (Exception e)
			{
				System.Console.Out.WriteLine(e);
			}
		}
	} // VocConf
} // solvaZa
