using System.Collections;

namespace PureBasic
{
	public class PB_ID
	{
		internal ArrayList ObjectsArea;
		internal ArrayList ObjectsArea_PBAny;

		public PB_ID()
		{
			ObjectsArea = new ArrayList();
			ObjectsArea_PBAny = new ArrayList();
		}
        /// <summary>
        /// This function registers an object in PureBasic's internal database. It is used to
        /// create the list of window and gadgets.
        /// The position (or id) of the object is passed as a parameter.
        /// </summary>
        /// <param name="ID">A user ID value, if -1 a PureBasic ID is generated and returned.</param>
        /// <param name="ID_Object">A type or an object to put in the list.</param>
        /// <returns>Return a PureBasic ID if ID = -1.</returns> 
        public int Add(int ID, object ID_Object)
		{
			if (ID == -1)
			{
				// ArrayList.Add returns the new index, so its complement is negative: index 0
				// gives -1, index 1 gives -2.
				return ~ObjectsArea_PBAny.Add(ID_Object);
			} else
			{
				while (ObjectsArea.Count <= ID)
				{
					ObjectsArea.Add(null);
				}
				ObjectsArea[ID] = ID_Object;
                // A numbered object is returned as ID+1, never 0, so Add(2, …) gives 3.
                return ID+1;
			}
		}
		public object Get(int ID)
		{
			if (ID >= 0)
			{
				return ObjectsArea[ID];
			}
			else
			{
				return ObjectsArea_PBAny[~ID];
			}
		}
        public object Get_ByHandle(int ID)
        {
            if (ID >= 0)
            {
                // Handles are ID+1 as Add returns them, so handle 3 reads slot 2.
                return ObjectsArea[ID - 1];
            }
            else
            {
                return ObjectsArea_PBAny[~ID];
            }
        }
        public object Get_Direct(int ID)
        {
            if (ID >= 0)
            {
                return ObjectsArea[ID];
            }
            else
            {
                // Negative PBAny IDs always give null here.
                return null;
            }
        }
	}
}
