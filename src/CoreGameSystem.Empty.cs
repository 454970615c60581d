using UnityEngine;

public partial class CoreGameSystem {

}
