using ProFit.Application.MVC;
using ProFit.Framework.Undo;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Media.Media3D;

namespace ProFit.Application.Main
{
    // Used to make the distinction between the different states of the graph in demo room mode.
    public enum DemoRoomState
    {
        // The messaging should be on top of the graph, however nothing else should be done to the graph (i.e. it should respond to
        // evet like hovering over points and whatnot).
        Graph,

        // In this state the Filter list is covered with the "GraphWithDemoRoom" message and the graph is muted.
        DemoRoomActive,

        // In this state the graph is muted and the cover is removed from the Filter List so the message is visible. The
        // message is still on top of the graph so the graph remains disabled.
        DemoRoomMuted
    }
}
