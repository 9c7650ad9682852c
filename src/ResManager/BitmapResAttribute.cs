/*
 * Attribute that names a bitmap resource and loads it on demand. The Bitmap getter fetches the
 * object from ResMng and turns an Icon into a Bitmap, then caches the result for later reads.
 */
using System;
using System.Drawing;

namespace Quest.MaintenancePlan.PL.ResManager
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
    internal sealed class BitmapResAttribute:Attribute
    {
        private readonly string name = String.Empty;
        private Bitmap bmp;
        private readonly bool large;

        /// <summary>
        /// Large defaults to true when only a name is given.
        /// </summary>
        public BitmapResAttribute(string name)
            : this(name,true)
        {
        }

        public BitmapResAttribute(string name,bool large)
		{
			this.name = name;
            this.large = large;
		}

        public bool Large
        {
            get
            {
                return large;
            }
        }

        public Bitmap Bitmap
        {
            get
            {
                // The resource is looked up only while bmp is null. A resource that is neither a
                // Bitmap nor an Icon leaves bmp null, so every later read looks it up again.
                if (bmp == null)
                {
                    object o = ResMng.GetObject(name);
                    if (o is Bitmap)
                    {
                        bmp = (Bitmap)o;
                    }
                    if (o is Icon)
                    {
                        bmp =((Icon) o).ToBitmap();
                    }
                }
                return bmp;
            }
        }
    }
}
