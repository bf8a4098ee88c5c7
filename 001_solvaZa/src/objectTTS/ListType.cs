/*
 * Holds public Boolean flags, one per object kind; every flag starts true except if30Virtual,
 * which starts false.
 */
using System;

namespace solvaZa.objectTTS
{
   public class ListType
   {
      public Boolean tts30M=true;

      public Boolean if30 = true;
      public Boolean if302 = true;
      public Boolean if310 = true;
      public Boolean if330 = true;

      public Boolean if340 = true;
      public Boolean if350 = true;
      public Boolean if360 = true;

      public Boolean if30Virtual = false;
      public Boolean machine = true;
      public Boolean hostCon = true;
   }
}
