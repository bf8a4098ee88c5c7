/*
 * Late-bound COM contract with an initialize call, access to the Ttsman and BuildParm, three
 * paired flags, two queues, display-string formatting and ArrayList utilities.
 */
using solvaZa.configuratore;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace solvaZa.userTTS
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IStrTTS
    {
        void initialize();
        Ttsman getTtsManInst();
        BuildParm getParmBuild();

        bool isFl_extpar();
        void setFl_extpar(Boolean fl_extpar);
        bool isFl_panc();
        void setFl_panc(Boolean fl_panc);
        bool isFl_consol();
        void setFl_consol(Boolean fl_consol);
        /// <summary>
        /// Fl_COM has a setter but no getter in this contract.
        /// </summary>
        void setFl_COM(Boolean fl_COM);
        /// <summary>
        /// One queue carries EvStrTTS frames and the other any object; clearQue takes no argument,
        /// so its signature does not say which queue it empties.
        /// </summary>
        void writeQueCOM(EvStrTTS frame);
        EvStrTTS readQueCOM();
        void clearQue();
        void writeQue(object frame);
        object readQue();
        /// <summary>
        /// ExstactDisplay splits a display string into an ArrayList, while SetDesc, SetVal and
        /// setDate return strings built from their arguments.
        /// </summary>
        ArrayList ExstactDisplay(String display);
        string SetDesc(String display, String subrig, int rig, int col);
        string SetVal(String display, ArrayList fieldval);
        string setDate(int ism, int isl);

        /// <summary>
        /// ArrayList helpers take the list as an argument; insertElem and addElem also pass a type
        /// string with the element.
        /// </summary>
        int getSize(ArrayList array);
        object getElem(int index, ArrayList array);
        void insertElem(int index, ArrayList array, object elem, string type);
        void addElem(ArrayList array, object elem, string type);
        void clearAList(ArrayList array);
        ArrayList buildAList();
        ArrayList castAList(object frame);
    }
}
