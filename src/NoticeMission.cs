/*
 * A notice type that adds no behavior to NoticeBasic's fading.
 */
using UnityEngine;

public class NoticeMission : NoticeBasic {


}
