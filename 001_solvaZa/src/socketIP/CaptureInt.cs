/*
 * Contract of bool getters for two flags and a frame indicator, each with a matching reset, plus
 * setDport, resPunConsu and killer.
 */
using solvaZa.objectTTS;
using solvaZa.objectTTS.StructDat;

namespace solvaZa.socketIP
{
    public interface CaptureInt
    {
        bool getFlFIN();

        bool getFlRST();

        void resFlg();

        bool getIsFrame();

        void resIsFrame();

        void killer();

        void setDport(int port);

        void resPunConsu();
    }
}
