namespace RMEDraw.Tests
{
    /// <summary>The models the tests run on, in the host stand-in's text format (feet).</summary>
    public static class Models
    {
        /// <summary>
        /// A water system: a main along X split by two tees, an elbow up to a riser carrying the riser-mark
        /// parameters, an elbow to a pipe with comments and an open end, a branch with a valve ending open in a
        /// wash basin's box, and a branch whose drawn line crosses the riser's.
        /// </summary>
        public const string Water = @"
level 1 1F 0
level 2 2F 10
plan 10 1F-给排水 1 0 -
view 11 剖面1 section
active 10
systemtype 20 给水系统 J
system 21 20 J1
pipe 101 21 0 0 3 20 0 3 50 type=镀锌钢管
instance 201 21 OST_PipeFitting 三通 标准 20 0 3 part=Tee ports=20,0,3;20,0,3;20,0,3
pipe 102 21 20 0 3 26 0 3 50 type=镀锌钢管
instance 202 21 OST_PipeFitting 三通 标准 26 0 3 part=Tee ports=26,0,3;26,0,3;26,0,3
pipe 103 21 26 0 3 30 0 3 50 type=镀锌钢管
instance 203 21 OST_PipeFitting 弯头 标准 30 0 3 part=Elbow ports=30,0,3;30,0,3
pipe 104 21 30 0 3 30 0 13 40 type=镀锌钢管 图周标号=1 图周可视编号=JL-1
instance 204 21 OST_PipeFitting 弯头 标准 30 0 13 part=Elbow ports=30,0,13;30,0,13
pipe 105 21 30 0 13 30 8 13 25 type=镀锌钢管 comment=户内1
pipe 106 21 20 0 3 20 5 3 25 type=镀锌钢管
instance 205 21 OST_PipeAccessory 截止阀 DN25 20 5 3 ports=20,5,3;20,5,3
pipe 107 21 20 5 3 20 10 3 25 type=镀锌钢管
instance 301 - OST_PlumbingFixtures 洗脸盆 台式 20 10.5 2.5 box=19,9.6,2;21,11.5,3.2
pipe 108 21 26 0 3 26 12 3 25 type=镀锌钢管
connect 101.1 201.0
connect 102.0 201.1
connect 106.0 201.2
connect 102.1 202.0
connect 103.0 202.1
connect 108.0 202.2
connect 103.1 203.0
connect 104.0 203.1
connect 104.1 204.0
connect 105.0 204.1
connect 106.1 205.0
connect 107.0 205.1
";
    }
}
