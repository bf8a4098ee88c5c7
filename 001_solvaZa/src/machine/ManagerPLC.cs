/*
 * Forwards station selection, current-station queries and the swap flag directly to the ManPLC
 * given to the constructor, adding no logic of its own.
 */
namespace solvaZa.machine;

public class ManagerPLC
{
    private ManPLC<ManagerPLC> manPLC = null;

    public ManagerPLC(ManPLC<ManagerPLC> emanPLC)
    {
        this.manPLC = emanPLC;
    }

    public void setStation(int station)
    {
        manPLC.setStation(station);
    }

    public int getStationAct()
    {
        return manPLC.getStationAct();
    }

    public void setSwap(bool isSwap)
    {
        manPLC.setSwap(isSwap);
    }
}
