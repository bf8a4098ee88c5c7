using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace solvaZa.socketIP
{
	/// <summary>
	/// gestisce i buffer con accesso in scrittura e lettura
	/// </summary>
	public class HandBuffer
	{
		//************************** 
		//* private 
		//**************************
		private int capacityQ;
		private Collection<object> buffer = null;
		
		public HandBuffer(Collection<object> buffer,int capacityQ)
		{
			this.buffer = buffer;
			// The supplied collection is emptied on construction; any content passed in is lost.
			ClearBuf();
			this.capacityQ = capacityQ;
		}

		//************************** 
		//* method
		//**************************
		
		/// <summary>
		/// ClearBuf vuota il buffer 
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void ClearBuf()
		{
			lock(buffer)
			{
				buffer.Clear();
			}
		}

		/// <summary>
		/// WriteBuf scrive nel buffer la frame 
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void WriteBuf(object frame)
		{
			// The count is checked outside lock(buffer); frames beyond capacity are dropped and
			// only logged.
			if(buffer.Count < capacityQ)
			{				
				// blocco di scrittura che libera il lock al termine
				lock(buffer)
				{
					buffer.Add(frame);
				}
			} else {
				Console.Out.WriteLine("Buffer full");
			}
		}		

		/// <summary>
		/// exctract frame
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object ReadBuf()
		{
			// read frame from buffer and delete
			object retFrame = null;
			
			try
			{
				// blocco di lettura che libera il lock al termine
				lock(buffer)
				{
					// On an empty buffer ElementAt throws, the catch swallows it, and the method
					// returns null.
					retFrame = buffer.ElementAt(0);
					buffer.RemoveAt(0);
	
				}
			}
			catch(Exception )
			{}
			 	
			return retFrame;
		}
		
		/// <summary>
		/// exctract frame without delete
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object extBuf(int index)
		{
			// read frame from buffer
			object retFrame = null;
			
			try
			{
				// blocco di lettura che libera il lock al termine
				lock(buffer)
				{
					// An out-of-range index returns null rather than throwing.
					retFrame = buffer.ElementAt(index);
				}
			}
			catch(Exception )
			{}
			 	
			return retFrame;
		}

		public int bufSize()
		{
			return buffer.Count;
		}
		
		/// <summary>
		/// isEmpty check buffer empty
		/// </summary>
		public bool isEmpty()
		{
			if(buffer.Count == 0) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// isFull check buffer full
		/// </summary>
		public bool isFull()
		{
			if(buffer.Count < capacityQ) {
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// isThrH check buffer soglia maggiore
		/// </summary>
		public bool isThrH()
		{
			// Integer division: with capacityQ 25 the high threshold is 22 and the low one is 2.
			if(buffer.Count > (9*capacityQ)/10) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// isThrL check buffer soglia minore
		/// </summary>
		public bool isThrL()
		{
			if(buffer.Count < capacityQ/10) {
				return true;
			} else {
				return false;
			}
		}
	}
}
